namespace CytaVel
{
    /// <summary>
    /// Interface for business center to access combobox Ma_dvcs
    /// </summary>
    public interface IBusinessCenter
    {
        /// <summary>
        /// Lets the host read or set the unit code.
        /// </summary>
        string Ma_dvcs { get; set; }
    }
}
