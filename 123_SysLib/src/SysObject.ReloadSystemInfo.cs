/*
 * Reloads the object's cached settings and lookup tables from SQL Server. Each loader builds a
 * SqlCommand, runs it through GetDataSet and takes result tables by index into properties, options
 * or variables. ReloadSystemInfo chains the date and unit setting loaders, then template info and
 * the view path. Several methods read UserInfo.Rows[0], so UserInfo must hold at least one row
 * first. ChangeDmdvcs rewrites DmdvcsInfo in place, so that table must already be loaded by
 * UpdateInfo or UpdateDmdvcs.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace SysLib
{

    public partial class SysObject: System.MarshalByRefObject, System.IDisposable
    {
      /// <summary>
      /// Replaces FreeCodeInfo with a fresh read of dmdtcb, the same table LoadDateSettings reads,
      /// and then passes it to CheckTable under the label "Free code".
      /// </summary>
      public void UpdateFreeCodeInfo()
      {
        SqlCommand cmSql = new SqlCommand("select * from dmdtcb");
        this.FreeCodeInfo = Sys_ClassObject.GetTable(this.GetDataSet(cmSql), 0); //Dataset0
        Sys_ClassObject.CheckTable(this.FreeCodeInfo, "Free code");
      }

      public void ReloadSystemInfo()
      {
        // Date settings load before unit settings and template info, and the view path is set last
        // from the M_docview value as it stands after those loads.
        LoadDateSettings();
        LoadUnitSettings();
        System_CommonMethods.UpdateTemplateInfo(this);
        //
        Set_ViewPath(Sys_ClassFunction.GetString(this, "M_docview"));
      }
      private void LoadUnitSettings()
      {
        SqlCommand cmSql = new SqlCommand("st_BaoCao_D");
        cmSql.Parameters.Add(Sys_ClassObject.ParamScalar("ma_dvcs", SqlDbType.VarChar));
        // Throws if UserInfo has no rows; the second parameter carries the current UnitCode, which
        // ChangeDmdvcs can change.
        cmSql.Parameters["ma_dvcs"].Value = Sys_ClassObject.GetRow(this.UserInfo.Rows[0], "ma_dvcs");
        cmSql.Parameters.Add(Sys_ClassObject.ParamScalar("M_ma_dvcs", SqlDbType.VarChar));
        cmSql.Parameters["M_ma_dvcs"].Value = UnitCode;
        DataTable temp = Sys_ClassObject.GetTable(this.GetDataSet(cmSql), 0);
        string control;
        // A key the procedure does not return leaves its counter at 0; if a key appears twice, the
        // later row wins.
        int m_ds = 0;
        int m_pb = 0;
        int m_tb = 0;
        int m_6h = 0;
        foreach (DataRow rownew in temp.Rows)
        {
          // Keys are trimmed and lower-cased so they match the lowercase case labels; every row,
          // not only the four below, is also stored as a variable under its key.
          control = Sys_ClassObject.GetString(Sys_ClassObject.GetRow(rownew, "ma_dt_co_ban")).Trim().ToLower();
          Sys_ClassObject.SetVariable(this, control, Sys_ClassObject.GetRow(rownew, "gia_tri"));
          switch (control)
          {
            case "dstm":
              m_ds = Sys_ClassObject.GetInt32(Sys_ClassObject.GetRow(rownew, "gia_tri"));
              break;
            case "pbtm":
              m_pb = Sys_ClassObject.GetInt32(Sys_ClassObject.GetRow(rownew, "gia_tri"));
              break;
            case "tbtm":
              m_tb = Sys_ClassObject.GetInt32(Sys_ClassObject.GetRow(rownew, "gia_tri"));
              break;
            case "6htm":
              m_6h = Sys_ClassObject.GetInt32(Sys_ClassObject.GetRow(rownew, "gia_tri"));
              break;
            default:

              break;
          }
        }
        // Each counter is written twice, as an option and as a main-form option, under an m_..in
        // name, e.g. a "DSTM " row with gia_tri 3 ends as m_dsin = 3 in both places.
        Sys_ClassObject.SetOption(this, "m_dsin", m_ds);
        Sys_ClassObject.SetOption(this, "m_pbin", m_pb);
        Sys_ClassObject.SetOption(this, "m_tbin", m_tb);
        Sys_ClassObject.SetOption(this, "m_6hin", m_6h);
        Sys_ClassObject.SetMainFormOption(this, "m_dsin", m_ds);
        Sys_ClassObject.SetMainFormOption(this, "m_pbin", m_pb);
        Sys_ClassObject.SetMainFormOption(this, "m_tbin", m_tb);
        Sys_ClassObject.SetMainFormOption(this, "m_6hin", m_6h);
      }

    private void LoadDateSettings()
    {
      SqlCommand cmSql = new SqlCommand("select * from dmdtcb");
      DataTable temp = Sys_ClassObject.GetTable(this.GetDataSet(cmSql), 0); //Dataset0
      string macode = "";
      foreach (DataRow rownew in temp.Rows)
      {
        // Every dmdtcb row becomes an option named by its trimmed, lower-cased key.
        macode = Sys_ClassObject.GetString(Sys_ClassObject.GetRow(rownew, "ma_dt_co_ban")).Trim().ToLower();
        string loai = Sys_ClassObject.GetString(Sys_ClassObject.GetRow(rownew, "loai")).Trim().ToLower();
        // Only loai "d" (after trim and lower-case) gets date handling; any other type stores
        // gia_tri unchanged.
        switch (loai)
        {
          case "d":
            DateTime dt_C19;
            // An empty value becomes DateTime.MinValue; otherwise the value is turned into text
            // and parsed with SysCultureInfo.
            if (Sys_ClassObject.IsRowEmpty(Sys_ClassObject.GetRow(rownew, "gia_tri"))) dt_C19 = DateTime.MinValue;
            else  dt_C19 = Sys_ClassObject.CToD(""+Sys_ClassObject.GetRow(rownew, "gia_tri")+"", this.SysCultureInfo);
            Sys_ClassObject.SetOption(this, macode, dt_C19);
            break;
          default:
            Sys_ClassObject.SetOption(this, macode, Sys_ClassObject.GetRow(rownew, "gia_tri"));
            break;
        }
      }
    }
                      
      /// <summary>
      /// "#,##0" has no '.' and gives 0; "#,##0.000;(#,##0.000)" gives 3, since the negative
      /// section is ignored.
      /// </summary>
      public static int GetFormatDecimal(string s)
      {
          s = s.Trim();
          int result = 0;
          // Only the part before the first ';' is used. The result comes from the text after the
          // '.' in its last ','-separated group, so "0.00" gives 2. A null s throws.
          string[] o1 =s.Split(';');

          string[] o2 = o1[0].Split(',');
          if (o2.Length >= 1)
          {
              string[] o3 = o2[o2.Length - 1].Split('.');
              if (o3.Length >= 2)
                  result = o3[1].Length;
          }

          return result;
      }
      /// <summary>
      /// Tải các bản danh mục cần thiết
      /// </summary>
      public void UpdateInfo2()
      {
          // Called without parameters, the procedure must return at least six tables in this
          // order; each is taken by index, so a change in result order would fill the wrong
          // properties.
          SqlCommand cmSql = new SqlCommand("st_DataInfo");
          DataSet mds = this.GetDataSet(cmSql);
          this.DmdmInfo = Sys_ClassObject.GetTable(mds, 0); //Dataset0
          Sys_ClassObject.CheckTable(this.DmdmInfo, "dmdm");
          this.DmPostInfo = Sys_ClassObject.GetTable(mds, 1); //Dataset1
          Sys_ClassObject.CheckTable(this.DmPostInfo, "Free code");
          // DmctInfo is the one table here not passed to CheckTable.
          this.DmctInfo = Sys_ClassObject.GetTable(mds, 2); //Dataset2
          this.FreeCodeInfo = Sys_ClassObject.GetTable(mds, 3); //Dataset3
          Sys_ClassObject.CheckTable(this.FreeCodeInfo, "Free code");
          this.Userlogs = Sys_ClassObject.GetTable(mds, 4); //Dataset4
          Sys_ClassObject.CheckTable(this.Userlogs, "user logs");
          this.TemplateOptions = Sys_ClassObject.GetTable(mds, 5); //Dataset5
          Sys_ClassObject.CheckTable(this.TemplateOptions, "template config options");
          //
          Sys_ClassObject.UpdateZWindows(this);
      }

      public void UpdateInfo()
      {
          // Same procedure as UpdateInfo2, but with the user, view type, a fixed nType of 0 and
          // the user's unit, and only tables 0 to 2 are used.
          SqlCommand cmSql = new SqlCommand("st_DataInfo");
          //
          cmSql.Parameters.Add(Sys_ClassObject.ParamScalar("user_id", SqlDbType.VarChar));
          cmSql.Parameters["user_id"].Value = Sys_ClassObject.GetString(Sys_ClassObject.GetRow(this.UserInfo.Rows[0], "user_id"));
          //
          cmSql.Parameters.Add(Sys_ClassObject.ParamScalar("sysType", SqlDbType.VarChar));
          cmSql.Parameters["sysType"].Value = Sys_ClassFunction.GetString(this, "M_docview");
          //
          cmSql.Parameters.Add(Sys_ClassObject.ParamScalar("nType", SqlDbType.Int));
          cmSql.Parameters["nType"].Value = 0;
          //
          cmSql.Parameters.Add(Sys_ClassObject.ParamScalar("ma_dvcs", SqlDbType.VarChar));
          cmSql.Parameters["ma_dvcs"].Value = Sys_ClassObject.GetString(Sys_ClassObject.GetRow(this.UserInfo.Rows[0], "ma_dvcs"));
          //
          DataSet mds =  this.GetDataSet(cmSql);

          // Table 0 is taken only when no unit table is loaded yet, so a table already rewritten
          // by ChangeDmdvcs survives the reload.
          if (DmdvcsInfo == null)
            this.DmdvcsInfo = Sys_ClassObject.GetTable(mds, 0);
          this.CommandInfo = Sys_ClassObject.GetTable(mds, 1);
          this.UserPro = Sys_ClassObject.GetTable(mds, 2);
      }

        public void UpdateUserlogs()
        {
            // Replaces Userlogs with the whole userlogs table, then passes it to CheckTable.
            SqlCommand cmSql = new SqlCommand("select * from userlogs");
            this.Userlogs =    Sys_ClassObject.GetTable(this.GetDataSet(cmSql), 0); //Dataset0
            Sys_ClassObject.CheckTable(this.Userlogs, "user logs");
        }

        public void UpdateDmFile()
        {
            SqlCommand cmSql = new SqlCommand("select * from dmfile");
            this.DmfileInfo = Sys_ClassObject.GetTable(this.GetDataSet(cmSql), 0); //Dataset0
        }

    /// <summary>
    /// Thong tin danh muc don vi he thong
    /// </summary>
    public void UpdateDmdvcs()
    {
      // Loads once; later calls keep whatever DmdvcsInfo holds, including the single row set by
      // ChangeDmdvcs.
      if (DmdvcsInfo == null)
      {
        SqlCommand cmSql = new SqlCommand("select * from dmdvcs");
        this.DmdvcsInfo = Sys_ClassObject.GetTable(this.GetDataSet(cmSql), 0); //Dataset0
      }
    }
    /// <summary>
    /// Ap dung co so don vi 
    /// </summary>
    public void ChangeDmdvcs(string ma_dvcs, string ten_dvcs, string ten_dvcs2)
    {
        // Leaves DmdvcsInfo with exactly one row for the chosen unit; throws if the table was
        // never loaded.
        this.DmdvcsInfo.Rows.Clear();
        DataRow row = Sys_ClassObject.GetNewRow(this.DmdvcsInfo);
        Sys_ClassObject.SetRow(row, "ma_dvcs", ma_dvcs);
        Sys_ClassObject.SetRow(row, "ten_dvcs", ten_dvcs);
        Sys_ClassObject.SetRow(row, "ten_dvcs2", ten_dvcs2);
        Sys_ClassObject.InsertRow(this.DmdvcsInfo, row);
        // UnitCode is set before SetCurrentUser and LoadSysVars, which both receive it.
        UnitCode = ma_dvcs;
        Sys_ClassObject.SetVariable(this, "m_ma_dvcs", ma_dvcs);
        //
        Logs.User.SetCurrentUser(UnitCode);
        LoadSysVars(UnitCode);

    }

    public void UpdateOptionByCurrentUnit()
    {
        // Reloads system variables for the current UnitCode without touching DmdvcsInfo.
        LoadSysVars(UnitCode);
    }

  }

}
