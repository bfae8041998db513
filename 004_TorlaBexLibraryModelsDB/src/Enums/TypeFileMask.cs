namespace TorlaBex.Library.Enums
{
    /// <summary>
    /// How a name mask matches: no star (exact), a leading star (the name ends with the mask), a
    /// trailing star (the name begins with it), or stars on both ends (the name contains it).
    /// The plug-ins name the four kinds differently, so the other names are aliases.
    /// </summary>
    public enum TypeFileMask
    {
        Exact,
        StartswithStar,
        EndswithStar,
        Both,

        none = Exact,
        endswith = StartswithStar,
        SuffixWild = StartswithStar,
        beginswith = EndswithStar,
        prefixWild = EndswithStar,
        contains = Both,
        Contains = Both
    }
}
