// Stand-in: writes PostgreSQL for the command trees of the EF6 provider stub (see README): the
// queries, inserts and updates that TorlaBex's data access and EF's own start-up make. Every value
// goes in as a parameter. Nested queries are merged into one SELECT where that keeps their meaning,
// so an ORDER BY is not lost inside a subquery.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Npgsql;

namespace NpgsqlEF6Stub
{
    internal class SqlGenerator
    {
        private class SqlSelect
        {
            public string Alias;    // the name the rows of From go by
            public string From;
            public string Columns;  // null: the columns of From
            public string Where;
            public string OrderBy;
            public string Limit;

            public override string ToString()
            {
                return "SELECT " + (Columns ?? "*") + " FROM " + From
                    + (Where == null ? "" : " WHERE " + Where)
                    + (OrderBy == null ? "" : " ORDER BY " + OrderBy)
                    + (Limit == null ? "" : " LIMIT " + Limit);
            }
        }

        private readonly NpgsqlCommand _command;
        private readonly Dictionary<string, string> _aliases = new Dictionary<string, string>();
        private int _values;

        public SqlGenerator(NpgsqlCommand command)
        {
            _command = command;
        }

        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static string Table(EntitySetBase set)
        {
            return Quote(set.Schema ?? set.EntityContainer.Name) + "." + Quote(set.Table ?? set.Name);
        }

        public static NpgsqlParameter CreateParameter(string name, TypeUsage type, object value)
        {
            NpgsqlParameter parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
            switch (((PrimitiveType)type.EdmType).PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: parameter.DbType = DbType.Boolean; break;
                case PrimitiveTypeKind.Int32: parameter.DbType = DbType.Int32; break;
                case PrimitiveTypeKind.Int64: parameter.DbType = DbType.Int64; break;
                case PrimitiveTypeKind.DateTime: parameter.DbType = DbType.DateTime; break;
                case PrimitiveTypeKind.Binary: parameter.DbType = DbType.Binary; break;
                case PrimitiveTypeKind.String: parameter.DbType = DbType.String; break;
            }
            return parameter;
        }

        public string Generate(DbCommandTree tree)
        {
            if (tree is DbQueryCommandTree)
                return Relation(((DbQueryCommandTree)tree).Query).ToString();
            if (tree is DbInsertCommandTree)
            {
                DbInsertCommandTree insert = (DbInsertCommandTree)tree;
                List<DbSetClause> set = insert.SetClauses.Cast<DbSetClause>().ToList();
                return "INSERT INTO " + Target(insert.Target)
                    + " (" + string.Join(", ", set.Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name)))
                    + ") VALUES (" + string.Join(", ", set.Select(s => Scalar(s.Value))) + ")"
                    + Returning(insert.Returning);
            }
            if (tree is DbUpdateCommandTree)
            {
                DbUpdateCommandTree update = (DbUpdateCommandTree)tree;
                return "UPDATE " + Target(update.Target) + " SET "
                    + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(s => Quote(((DbPropertyExpression)s.Property).Property.Name) + " = " + Scalar(s.Value)))
                    + " WHERE " + Scalar(update.Predicate)
                    + Returning(update.Returning);
            }
            // Delete and function command trees are refused in this stub, while the public
            // PostgreSQL provider for EF6 also writes DELETE statements.
            throw new NotSupportedException(tree.GetType().Name);
        }

        private string Target(DbExpressionBinding target)
        {
            return Table(((DbScanExpression)target.Expression).Target) + " AS " + Quote(target.VariableName);
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + Columns(returning);
        }

        private SqlSelect Relation(DbExpression e)
        {
            SqlSelect select;
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Filter:
                    DbFilterExpression filter = (DbFilterExpression)e;
                    select = Bind(filter.Input);
                    string predicate = Scalar(filter.Predicate);
                    select.Where = select.Where == null ? predicate : "(" + select.Where + ") AND " + predicate;
                    return select;
                case DbExpressionKind.Project:
                    DbProjectExpression project = (DbProjectExpression)e;
                    select = Bind(project.Input);
                    select.Columns = Columns(project.Projection);
                    return select;
                case DbExpressionKind.Sort:
                    DbSortExpression sort = (DbSortExpression)e;
                    select = Bind(sort.Input);
                    select.OrderBy = string.Join(", ", sort.SortOrder.Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
                    return select;
                case DbExpressionKind.Limit:
                    DbLimitExpression limit = (DbLimitExpression)e;
                    select = Relation(limit.Argument);
                    select.Limit = Scalar(limit.Limit);
                    return select;
                case DbExpressionKind.GroupBy:
                    // Only whole-table aggregates, such as EF's count of __MigrationHistory rows.
                    DbGroupByExpression group = (DbGroupByExpression)e;
                    select = Bind(group.Input.Expression.Bind());
                    _aliases[group.Input.VariableName] = select.Alias;
                    RowType groupRow = (RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType;
                    select.Columns = string.Join(", ", group.Aggregates.Select((a, i) => Aggregate(a) + " AS " + Quote(groupRow.Properties[i].Name)));
                    return select;
                default:
                    // Joins, Distinct, Skip and other query kinds throw in this stub, while the
                    // public provider translates them.
                    throw new NotSupportedException("Query expression " + e.ExpressionKind);
            }
        }

        /// <summary>
        /// The rows of a binding, merged into the query below it while that has no projection yet,
        /// else that query as a subquery under the binding's name.
        /// </summary>
        private SqlSelect Bind(DbExpressionBinding binding)
        {
            if (binding.Expression.ExpressionKind == DbExpressionKind.Scan)
                return new SqlSelect { Alias = binding.VariableName, From = Table(((DbScanExpression)binding.Expression).Target) + " AS " + Quote(binding.VariableName) };
            SqlSelect select = Relation(binding.Expression);
            if (select.Columns != null)
                return Wrap(select, binding.VariableName);
            _aliases[binding.VariableName] = select.Alias;
            return select;
        }

        private static SqlSelect Wrap(SqlSelect select, string alias)
        {
            return new SqlSelect { Alias = alias, From = "(" + select + ") AS " + Quote(alias) };
        }

        private string Columns(DbExpression projection)
        {
            if (projection.ExpressionKind != DbExpressionKind.NewInstance)
                return Scalar(projection) + " AS \"C1\"";
            RowType row = (RowType)projection.ResultType.EdmType;
            return string.Join(", ", ((DbNewInstanceExpression)projection).Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(row.Properties[i].Name)));
        }

        private string Aggregate(DbAggregate aggregate)
        {
            DbFunctionAggregate function = (DbFunctionAggregate)aggregate;
            if (function.Function.Name == "Count")
                return "COUNT(*)";
            // Only Count is translated here, so Sum, Max and the other aggregates throw, unlike in
            // the public provider.
            throw new NotSupportedException("Aggregate " + function.Function.Name);
        }

        private string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Property:
                    DbPropertyExpression property = (DbPropertyExpression)e;
                    string variable = ((DbVariableReferenceExpression)property.Instance).VariableName;
                    string alias;
                    return Quote(_aliases.TryGetValue(variable, out alias) ? alias : variable) + "." + Quote(property.Property.Name);
                case DbExpressionKind.Constant:
                    string name = "v" + _values++;
                    _command.Parameters.Add(CreateParameter(name, e.ResultType, ((DbConstantExpression)e).Value));
                    return "@" + name;
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.Equals: return Binary(e, " = ");
                case DbExpressionKind.LessThanOrEquals: return Binary(e, " <= ");
                case DbExpressionKind.GreaterThanOrEquals: return Binary(e, " >= ");
                case DbExpressionKind.And: return Binary(e, " AND ");
                case DbExpressionKind.Function:
                    DbFunctionExpression function = (DbFunctionExpression)e;
                    if (function.Function.NamespaceName == "Edm" && function.Function.Name == "CurrentDateTime")
                        return "LOCALTIMESTAMP";
                    // CurrentDateTime is the only canonical function translated in this stub,
                    // while the public provider also maps the string and date functions.
                    throw new NotSupportedException("Function " + function.Function.FullName);
                default:
                    // In this stub, comparisons other than =, <= and >= throw, as do Or, Not, Like
                    // and IsNull, all of which the public provider supports.
                    throw new NotSupportedException("Expression " + e.ExpressionKind);
            }
        }

        private string Binary(DbExpression e, string op)
        {
            DbBinaryExpression binary = (DbBinaryExpression)e;
            return "(" + Scalar(binary.Left) + op + Scalar(binary.Right) + ")";
        }
    }
}
