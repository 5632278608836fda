/*
 * Position stores a row and column pair that defaults to -1, -1. ExTextBox keeps a second text
 * that replaces Text when StartupBase.M_LAN is "E".
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace JalroTra
{
    public class Position
    {
        public int iRow { get; set; }
        public int iColumn { get; set; }

        public Position()
        {
            iRow = -1;
            iColumn = -1;
        }
        
        public Position(int r, int c)
        {
            iRow = r;
            iColumn = c;
        }
    }

    public class ExTextBox : TextBox
    {
        string _text2;
        
        public string Text2
        {
            get { return _text2; }
            set
            {
                // Setting the same value again does nothing, so Text is overwritten only when
                // Text2 actually changes to something non-empty.
                if (_text2 == value)
                    return;
                
                _text2 = value;
                Onchange();
            }
        }

        void Onchange()
        {
            if (StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(Text2))
                Text = Text2;
        }
    }
}
