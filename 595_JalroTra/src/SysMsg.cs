using System;
using System.Linq;
using System.Collections.Generic;

namespace JalroTra
{
    

    /// <summary>
    /// Process-wide registry of named actions and confirmations; handlers stay in static
    /// dictionaries until removed.
    /// </summary>
    public sealed class SysMsg
    {
        public delegate void ActionMessage(params object[] args);

        public delegate bool ConfirmMessage(params object[] args);

        #region Static member

        public static bool CanDoIt(String id, params object[] args)
        {
            return DoManager.CanDoIt(id, args);
        }

        public static void DoIt(String id, params object[] args)
        {
            DoManager.DoIt(id, args);
        }

        

        /// <summary>
        /// Đăng ký hành động khi cần thiết
        /// </summary>
        /// <param name="id">GUID tức tên</param>
        /// <param name="action">Event thực hiện hành động params(Các biến liên quan đến hành động)</param>
        public static void RegistryDoIt(String id, ActionMessage action)
        {

            DoManager.RegistryDoIt(id, action);
        }

        /// <summary>
        /// Đăng ký xác nhận xem có nên thực hiện hành động hay không (true/ false)
        /// </summary>
        /// <param name="id">GUID tức tên</param>
        /// <param name="action">event xác nhận params(biến liên quan đến hành động)</param>
        public static void RegistryCanDoIt(String id, ConfirmMessage action)
        {


            DoManager.RegistryCanDoIt(id, action);

        }

        public static void RemoveDoIt(String id)
        {
            DoManager.RemoveDoIt(id);
        }

        public static void RemoveCanDoIt(String id)
        {
            DoManager.RemoveCanDoIt(id);
        }


        /// <summary>
        /// Quản lý việc gọi, xác nhận hành động
        /// </summary>
        private class DoManager
        {
            /// <summary>
            /// Keys use the default ordinal comparison, so ids that differ only in case are
            /// separate entries.
            /// </summary>
            private static Dictionary<String, ActionMessage> listaction = new Dictionary<string, ActionMessage>();

            private static Dictionary<String, ConfirmMessage> listconfirm = new Dictionary<string, ConfirmMessage>();

            internal static void RegistryDoIt(String id, ActionMessage action)
            {
                // Registering an existing id replaces its handler rather than adding a second one;
                // the same holds for confirmations.
                if (listaction.Any(a => a.Key == id)) listaction.Remove(id);
                    listaction.Add(id, action);

            }

            internal static void RegistryCanDoIt(String id, ConfirmMessage action)
            {
                if (listconfirm.Any(a => a.Key == id)) listconfirm.Remove(id);

                    listconfirm.Add(id, action);
            }

            internal static void RemoveDoIt(String id)
            {
                if (listaction.Any(a => a.Key == id)) listaction.Remove(id);
            }

            internal static void RemoveCanDoIt(String id)
            {
                if (listconfirm.Any(a => a.Key == id)) listconfirm.Remove(id);
            }


            internal static bool CanDoIt(String id, params object[] args)
            {
                // Returns false both when no confirmation is registered and when the handler
                // throws; the exception is swallowed.
                if (listconfirm.Any(a => a.Key == id))
                {
                    try { return listconfirm[id](args); }
                    catch (Exception) { }
                }


                return false;
            }

            internal static void DoIt(String id, params object[] args)
            {
                // An unknown id is ignored, and exceptions from the action are swallowed, so
                // callers get no sign that nothing ran.
                if (!listaction.Any(a => a.Key == id))
                {
                }
                else
                {
                    try { listaction[id](args); }
                    catch (Exception) { }
                }

            }
        }
        #endregion
    }
}
