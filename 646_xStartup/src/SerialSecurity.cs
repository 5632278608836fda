/*
 * Holds the data behind colour-keyed hot spots. HotSpotEventArgs carries one hot spot with a
 * tooltip-cancel flag, the mouse arguments and a rectangle. Each HotSpotElement stores a colour,
 * an ID, text and a Command object it owns. HotSpotElementCollection finds elements by colour.
 * FindHotSpot matches on the red, green and blue channels only, while ContainsColor and the
 * SetItem guard use full Color equality.
 */
using System.Windows;
using System.Windows.Controls;
using SmModel;
using SmDefine;

namespace xStartup
{
    public class HotSpotEventArgs : System.EventArgs
    {
        public HotSpotElement HotSpot;
        public bool CancelTooltip;
        public System.Windows.Input.MouseEventArgs mouseArg;
        public ImageMap.MyRectangle RectHot = new ImageMap.MyRectangle();
    }

    public class HotSpotElement
    {
        private System.Windows.Media.Color m_hotSpotColor;
        private int m_hotSpotID;
        private string m_description;
        private string m_title;
        /// <summary>
        /// This instance is never replaced. The Command setter passes it, with the new value, to
        /// GenTreeMenu.CopyCommand instead of storing the incoming reference.
        /// </summary>
        private Command m_Command = new Command();

        public HotSpotElement()
        {
        }



        public System.Windows.Media.Color HotSpotColor
        {
            get { return this.m_hotSpotColor; }
            set { this.m_hotSpotColor = value; }
        }


        public int HotSpotID
        {
            get { return this.m_hotSpotID; }
            set { this.m_hotSpotID = value; }
        }


        public string Description
        {
            get { return this.m_description; }
            set { this.m_description = value; }
        }

        public string Title
        {
            get { return this.m_title; }
            set { this.m_title = value; }
        }

        public Command Command
        {
            get { return m_Command; }
            set { GenTreeMenu.CopyCommand(value, m_Command); }
        }

        public override string ToString()
        {
            // For example, ID 3 with pure red gives "ID:3 || Color:R255G0B0 \n"; alpha is not
            // shown.
            string s = $"ID:{HotSpotID.ToString()} || Color:R{HotSpotColor.R}G{HotSpotColor.G}B{HotSpotColor.B} \n";

            return s;
        }
    }


    public class HotSpotElementCollection : System.Collections.ObjectModel.Collection<HotSpotElement>
    {
        public HotSpotElementCollection()
        {
            
        }

        public bool ContainsColor(System.Windows.Media.Color clr)
        {
            for (int i = 0; (i <= this.Count - 1); i++)
            {
                HotSpotElement item = this.Items[i];
                // Uses Color.Equals on the whole struct, not the RGB-only test in SoSanhMau.
                if (item.HotSpotColor.Equals(clr))
                {
                    return true;
                }
            }

            return false;
        }

        public HotSpotElement FindHotSpot(System.Windows.Media.Color clr)
        {
            for (int i = 0; (i <= this.Count - 1); i++)
            {
                HotSpotElement item = this.Items[i];
                // This is a linear scan where the first element with matching RGB wins. It returns
                // null when none match.
                if (SoSanhMau(item.HotSpotColor, clr))
                {
                    return item;
                }
            }

            return null;
        }

        private bool SoSanhMau(System.Windows.Media.Color c1, System.Windows.Media.Color c2)
        {
            // Compares blue, green and red with non-short-circuit &, ignoring alpha.
            if (!((c1.B == c2.B) & (c1.G == c2.G) & (c1.R == c2.R)))
                return false;
            else
                return true;
           
        }
        protected override void InsertItem(int index, HotSpotElement item)
        {
            // Insertion, which Add uses, has no colour check, so Add can put two elements with the
            // same colour into the list.
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, HotSpotElement item)
        {
            // Replacement is silently skipped when any element has this colour, including the
            // element being replaced.
            if (!this.ContainsColor(item.HotSpotColor))
            {
                base.SetItem(index, item);
            }
        }
        
    }
}
