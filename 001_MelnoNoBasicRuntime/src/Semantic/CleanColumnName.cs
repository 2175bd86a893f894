namespace MelnoNo.BasicRuntime.Semantic
{
    /// <summary>
    /// Makes a semantic column name usable in the SQL that queries it: surrounding blanks are
    /// dropped and double quotes, which would end a quoted identifier, are removed.
    /// </summary>
    public static class CleanColumnName
    {
        public static string GetCleanColumnName(string strColumnName)
        {
            return strColumnName == null ? null : strColumnName.Trim().Replace("\"", string.Empty);
        }
    }
}
