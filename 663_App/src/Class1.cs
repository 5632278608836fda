/*
 * Defines the color entries used for image-map selection, the event data raised when one is
 * selected, and a collection that looks entries up by RGB value. Each ColorItem owns one Command
 * object for its whole life, and assigning Command copies state into it rather than replacing it.
 * The collection answers containment with full color equality but finds entries by red, green and
 * blue only, and it filters only index replacement.
 */
namespace App
{

    public class ColorSelectionEventArgs : System.EventArgs
    {
        public ColorItem Item;
        public bool IsSelected;
        public System.Windows.Input.MouseEventArgs MouseArgs;
        /// <summary>
        /// Starts as the zero-sized default bounds until a handler assigns a real region.
        /// </summary>
        public ImageMapControl.PixelBounds Selection = default(ImageMapControl.PixelBounds);
    }


    public class ColorItem
    {
        private System.Windows.Media.Color _color;
        private int _id;
        private string _name;
        private string _description;
        private SmDefine.Command _command = new SmDefine.Command();

        public System.Windows.Media.Color Color
        {
            get
            {
                return this._color;
            }
            set
            {
                this._color = value;
            }
        }

        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }

            set
            {
                this._description = value;
            }
        }

        /// <summary>
        /// The getter always returns the instance created with the item; the setter copies the
        /// given command's state into it through CommandGrouper.CopyCommandState, so references
        /// already held to Command stay current.
        /// </summary>
        public SmDefine.Command Command {
            get { return _command; }
            set { CommandGrouper.CopyCommandState(value, _command); }
        }


        public override string ToString()
        {
            // Id 3 with pure red gives "3, r:255.g:0.b:0"; alpha is not shown.
            return string.Format("{0}, r:{1}.g:{2}.b:{3}", Id, Color.R, Color.G, Color.B);
        }
    }


    public class ColorItemCollection : System.Collections.ObjectModel.Collection<ColorItem>
    {

        /// <summary>
        /// Uses the Color equality operator, which also compares alpha, so a half-transparent red
        /// is not found where FindColor would match it.
        /// </summary>
        public bool ContainsColor(System.Windows.Media.Color color)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                ColorItem item = (ColorItem)this[i];
                if (item.Color == color)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first entry whose red, green and blue match, ignoring alpha, or null when
        /// none does.
        /// </summary>
        public ColorItem FindColor(System.Windows.Media.Color color)
        {
            for (int i = 0; i <= this.Count - 1; i++)
            {
                ColorItem item = (ColorItem)this[i];
                if (ColorsMatch(item.Color, color))
                    return item;
            }

            return null;
        }

        private bool ColorsMatch(System.Windows.Media.Color first, System.Windows.Media.Color second)
        {
            if (first.B == second.B && (first.G == second.G && first.R == second.R))
                return true;
            else
                return false;

        }

        /// <summary>
        /// A replacement is dropped silently when any entry, including the one at index, already
        /// has that color, so putting a different red item at a slot holding red leaves the slot
        /// unchanged. Add and Insert are not filtered here.
        /// </summary>
        protected override void SetItem(int index, ColorItem item)
        {
            if (!ContainsColor(item.Color))
                base.SetItem(index, item);

        }
    }
}
