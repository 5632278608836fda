using System.Windows;

namespace SysLib
{
    /// <summary>
    /// SysReport的Report Object
    /// </summary>
    public class ReportObject : SysReport.ClsReport
    {
        #region 建構元
        /// <summary>
        /// 建構元
        /// </summary>
        /// <param name="form">目前Form</param>
        /// <param name="SysObj">Middle Sevevr給的SysObject</param>
        public ReportObject(Window form, SysObject SysObj) : base(form, SysObj)
        {
        }
        #endregion
    }
}
