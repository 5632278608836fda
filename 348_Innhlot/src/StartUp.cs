/*
 * Configures the shared StartupBase for this module. It sets the table name and caption, uses
 * ma_lot and ma_vt as key fields, inserts the menu entry and registers FrmDMPhanNhom with
 * SaveType.None and a status display.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data.SqlClient;


namespace Innhlot
{
    public class StartUp : JalroTra.StartupBase
    {
        public StartUp()
            : base()
        {
            TableName = "N.hom lot";
            Text = "D.m.c x.p nhm lot";

            KeyField = "ma_lot";
            KeyField2 = "ma_vt";
            InsertMenu("05");
            Create_AddItem("FrmDMPhanNhom", 
                SaveType.None, "N.hom lot -- D.m.c x.p nhm lot", "N.hom lot -- D.m.c x.p nhm lot");
            Create_AddStatus(showStatus);
        }
    }
}
