namespace DataAnalysis
{
    /// <summary>
    /// The kinds of database object resource.SaveDefinition scripts. The module's own type, which no part
    /// holds; written from its callers. The member names are written into the DROP statement
    /// (DROP PROCEDURE / DROP FUNCTION), so they must stay upper case.
    /// </summary>
    public enum DbObjectTypes
    {
        PROCEDURE,
        FUNCTION
    }
}
