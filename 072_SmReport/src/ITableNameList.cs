namespace SmReport
{
    /// <summary>
    /// Interface
    /// </summary>
    public interface ITableNameList
    {
        /// <summary>
        /// Get name by a given code.
        /// </summary>
        /// <param name="code">code</param>
        /// <returns></returns>
        string GetName(string code);
    }
}
