/*
 * Maps a CLR type to the SqlDbType used for it, and lets "WeltaLor.SM.Input.FormInputLib" supply
 * the answer first.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Controls;
using SmErrorLib;
using Sm;
using JalroTra;
using LordeVik;
using Infragistics.Windows.Editors;

namespace LorlaNor.SM.Input
{
    class FormInputLib
    {
        public SqlDbType ConvertType( Type type )
        {
            object[] oPara = { type };
            object objRet = Call.Method("WeltaLor.SM.Input.FormInputLib", "ConvertType", null, oPara);
            if (objRet != null) { return (SqlDbType)objRet; }

            // Matching is on Type.Name only, so the namespace is ignored; unlisted names such as
            // "Int32" fall to Variant, and "String" maps to the fixed-length Char.
            string sType = ( oPara[0] as Type ).Name;
            switch( sType )
            {
                case "Int64":
                    return SqlDbType.BigInt;
                case "Decimal":
                    return SqlDbType.Decimal;
                case "DateTime":
                    return SqlDbType.DateTime;
                case "Byte[]":
                    return SqlDbType.Binary;
                case "Boolean":
                    return SqlDbType.Bit;
                case "String":
                    return SqlDbType.Char;
                default:
                    return SqlDbType.Variant;
            }
        }
    }

}
