using System;
using System.Collections.Generic;
using System.Linq;


namespace SmReport
{
    public partial class Report
    {
        private List<Action> _actionList = new List<Action>();
        Dictionary<string, object> _dic = new Dictionary<string, object>();

        public void RegisterAction(Action action)
        {
            _actionList.Add(action);
        }

        public void Update()
        {
            foreach (var action in _actionList)
                action.Invoke();
        }
       


        /// <summary>
        /// Shared settings store. Auto keeps its own separate instance, so values set here are not
        /// seen by Auto.
        /// </summary>
        public static Report Properties = new Report();

        public object this[string name]
        {
            get { return GetValue(name); }
            set { SetValue(name, value); }
        }

        public object GetValue(string name)
        {
            if (_dic.Any(x => x.Key == name))
                return _dic[name];
            return "";
        }
        public void SetValue(string name, object value)
        {
            _dic[name] = value;
        }

        public class Auto
        {
            internal static void RegisterAutoPrint(Action action)
            {
                // Keeps at most one print action, because a new registration replaces the old one.
                if (report._actionList.Any()) report._actionList.Clear();
                report.RegisterAction(action);
            }
            internal static bool IsAutoPrint()
            {
                return report.GetValue("Auto").ToString() == "1";
            }
            public static void PrintIt()
            {
                report.SetValue("Auto", "1");
            }

            internal static void Print()
            {
                if (report.GetValue("Auto").ToString() != "1")
                    return;

                report.Update();
                // The flag is reset only after the actions run, so one PrintIt prints once. If an
                // action throws, the flag stays "1".
                report.SetValue("Auto", "0");
            }
            private static Report report = new Report();
        }
    }
}
