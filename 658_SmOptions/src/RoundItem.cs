/*
 * A plain data holder with three string properties and two constructors; ScaleName is backed by
 * _rName, and the parameterless constructor leaves every property null.
 */
namespace SmOptions
{
    public class RoundItem
    {
        string _rName;
        string _ipName;
        string _roundName;

        public string ScaleName
        {
            get
            {
                return _rName;
            }
            set
            {
                _rName = value;
            }
        }

        public string IpName { get { return _ipName; } set { _ipName = value; } }
        public string RoundName { get { return _roundName; } set { _roundName = value; } }

        public RoundItem()
        {
        }
        /// <summary>
        /// Assigns through the property setters in argument order.
        /// </summary>
        public RoundItem(string scaleName, string ipName, string roundName)
        {
            ScaleName = scaleName;
            IpName = ipName;
            RoundName = roundName;
        }
    }
}
