// Stand-in: the provider manifest of the EF6 provider stub for PostgreSQL (see README). It maps
// the model's EDM types to the store types in ProviderManifest.xml and back.
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;

namespace NpgsqlEF6Stub
{
    public class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("NpgsqlEF6Stub.ProviderManifest.xml")))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            PrimitiveType edmType = StoreTypeNameToEdmPrimitiveType[storeType.EdmType.Name];
            switch (storeType.EdmType.Name)
            {
                case "varchar":
                    Facet facet;
                    if (storeType.Facets.TryGetValue("MaxLength", false, out facet) && !facet.IsUnbounded && facet.Value != null)
                        return TypeUsage.CreateStringTypeUsage(edmType, true, false, (int)facet.Value);
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edmType, false);
                case "rowversion":
                    return TypeUsage.CreateBinaryTypeUsage(edmType, true, 8);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            PrimitiveType primitive = (PrimitiveType)edmType.EdmType;
            switch (primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["bool"]);
                case PrimitiveTypeKind.Int32:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["int4"]);
                case PrimitiveTypeKind.Int64:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["int8"]);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["timestamp"]);
                case PrimitiveTypeKind.Binary:
                    return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["bytea"], false);
                case PrimitiveTypeKind.String:
                    Facet facet;
                    if (edmType.Facets.TryGetValue("MaxLength", false, out facet) && !facet.IsUnbounded && facet.Value != null)
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, (int)facet.Value);
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                default:
                    // Decimal, Double, Guid and the other primitive kinds throw in this stub,
                    // whereas the public Npgsql manifest maps them to store types such as numeric,
                    // float8 and uuid.
                    throw new NotSupportedException("No PostgreSQL store type for " + primitive.PrimitiveTypeKind);
            }
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // This stub throws for every information type, while the public provider returns the
            // store schema definition and mapping readers from here.
            throw new NotSupportedException(informationType);
        }
    }
}
