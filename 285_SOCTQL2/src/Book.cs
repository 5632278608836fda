namespace SOCTQL2
{
    /// <summary>
    /// One invoice book of a notice: template, serial and number range, as V_Nhan compares them.
    /// </summary>
    public class Book
    {
        public string Mau { get; set; }
        public string Ky_hieu { get; set; }
        public decimal Tu_so { get; set; }
        public decimal Den_so { get; set; }

        public Book Copy()
        {
            return (Book)MemberwiseClone();
        }
    }
}
