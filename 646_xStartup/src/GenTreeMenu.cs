/*
 * Turns a flat list of Command records into menu structures. Commands are linked in two ways: a
 * child's menu_id0 names its parent, and commands sharing the first two characters of menu_id
 * belong to one module. AddTree builds nested lists of copied commands under a parent key. The
 * InitMenu methods filter one module by nh_menu or by parent, and InitHotSpot turns coloured
 * commands into HotSpotElement entries. CopyCommand is the shared field copier and leaves
 * SubMenuList alone, so callers create that list themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using Infragistics.Windows.OutlookBar;
using Microsoft.Win32;
using JalroTra;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using SmDefine;
using SmErrorLib;
using System.Drawing;
using System.Linq;
using Label = System.Windows.Controls.Label;
using Command = SmDefine.Command;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace xStartup
{
    public class GenTreeMenu
    {
        public GenTreeMenu()
        {
        }

        
        /// <summary>
        /// Returns one copy for each command whose trimmed menu_id0 equals sParentKey, in Stt
        /// order. Each copy's SubMenuList is flat. For every command in the same module with
        /// left_menu "0", it holds a header Command with only bar set (short_bar when Startup.M_LAN
        /// is "1", else short_bar2), followed by copies of that group's children. An exception,
        /// such as a menu_id shorter than two characters, is logged, and the commands built so far
        /// are returned.
        /// </summary>
        public List<Command> AddTree(string sParentKey, IEnumerable<Command> mList)
        {
            List<Command> mBar = new List<Command>();
            try
            {
                if (mList.Where(p => p.menu_id0.Trim() == sParentKey.Trim()).Count() > 0)
                {
                    IEnumerator<Command> enu =
                        mList.Where(p => p.menu_id0.Trim() == sParentKey.Trim()).OrderBy(p => p.Stt).GetEnumerator();

                    while (enu.MoveNext())
                    {
                        Command childMenu = enu.Current;
                        Command currentMenu = new Command();
                        CopyCommand(childMenu, currentMenu);
                        currentMenu.SubMenuList = new List<Command>();

                        List<Command> menuGroupList =
                            mList.Where(p => p.menu_id.Substring(0, 2) == childMenu.menu_id.Substring(0, 2) && p.left_menu == "0").ToList();
                        foreach (var grpItem in menuGroupList)
                        {
                            Command newGroupName = new Command();
                            newGroupName.bar = Startup.M_LAN == "1"
                                ? grpItem.short_bar
                                : grpItem.short_bar2;
                            currentMenu.SubMenuList.Add(newGroupName);


                            // Unlike the top-level match, this comparison is not trimmed, so a
                            // padded menu_id0 does not match its group.
                            List<Command> submenuList =
                                mList.Where(p => p.menu_id0 == grpItem.menu_id).ToList();
                            AddChildTree(submenuList, currentMenu);

                        }

                        mBar.Add(currentMenu);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return mBar;
        }
        
        public void AddChildTree(List<Command> mList, Command currentMenu)
        {
            foreach (var entry in mList)
            {
                Command mItem = new Command();

                CopyCommand(entry, mItem);
                currentMenu.SubMenuList.Add(mItem);
            }
        }

        /// <summary>
        /// Returns copies of the commands in sParentKey's module whose trimmed nh_menu is "1".
        /// sParentKey and every menu_id need at least two characters or Substring throws, and
        /// nothing here catches the exception.
        /// </summary>
        public static List<Command> InitMenu1(string sParentKey, IEnumerable<Command> mList)
        {
            List<Command> submenuList = new List<Command>();
            IEnumerator<Command> sub = mList.Where(p => p.menu_id.Substring(0, 2) == sParentKey.Substring(0, 2) && p.nh_menu.Trim() == "1").GetEnumerator();

            while (sub.MoveNext())
            {
                Command temp = sub.Current;
                Command command = new Command();
                CopyCommand(temp, command);
                submenuList.Add(command);
            }
            return submenuList;
        }

        /// <summary>
        /// Applies the same module filter with nh_menu "0", but returns the Command objects from
        /// mList themselves rather than CopyCommand copies.
        /// </summary>
        public static List<Command> InitMenu2(string sParentKey, IEnumerable<Command> mList)
        {
            List<Command> submenuList =
              mList.Where(p => p.menu_id.Substring(0, 2) == sParentKey.Substring(0, 2) && p.nh_menu.Trim() == "0").ToList();
            return submenuList;
        }

        /// <summary>
        /// Returns the direct children by trimmed menu_id0, again as the source objects.
        /// </summary>
        public static List<Command> InitMenu3(string sParentKey, IEnumerable<Command> mList)
        {
            List<Command> submenuList = mList.Where(p => p.menu_id0.Trim() == sParentKey.Trim()).ToList();
            return submenuList;
        }

        /// <summary>
        /// Builds one HotSpotElement for each command in the module with a non-empty Color_Menu.
        /// HotSpotID is numbered from 0 in enumeration order, and each element is inserted at that
        /// index, so every ID equals its position.
        /// </summary>
        public static HotSpotElementCollection InitHotSpot(string sParentKey, IEnumerable<Command> mList)
        {
            HotSpotElementCollection HotSpots = new HotSpotElementCollection();
            int n = -1;
            try
            {
                IEnumerator<Command> hotspot = mList.
                    Where(p => p.menu_id.Substring(0, 2) == sParentKey.Substring(0, 2)
                               && string.IsNullOrEmpty(p.Color_Menu) == false).GetEnumerator();
                while (hotspot.MoveNext())
                {
                    Command item = hotspot.Current;
                    Command temp = new Command();
                    CopyCommand(item, temp);

                    HotSpotElement e = new HotSpotElement();
                    n += 1;
                    e.HotSpotID = n;
                    CopyCommand(item, e.Command);

                    // The filter tests Color_Menu, but the colour is parsed from Color as a signed
                    // ARGB integer: -16776961 is 0xFF0000FF, giving A 255, R 0, G 0, B 255. If
                    // parsing fails the value stays Color.Empty, whose channels are all zero, so
                    // the hotspot is transparent.
                    System.Drawing.Color colorMenu = System.Drawing.Color.Empty;
                    try
                    {
                        colorMenu = System.Drawing.Color.FromArgb(int.Parse(item.Color.ToString()));
                    }
                    catch (Exception ex)
                    {
                    }

                    e.HotSpotColor = System.Windows.Media.Color.FromArgb(colorMenu.A, colorMenu.R, colorMenu.G,
                        colorMenu.B);

                    e.Description = item.bar.ToString();

                    e.Title = item.bar.ToString();
                    HotSpots.Insert(n, e);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return HotSpots;
        }
        
        /// <summary>
        /// Copies the listed fields one by one. SubMenuList is not among them, so AddTree assigns a
        /// new list after each copy.
        /// </summary>
        public static void CopyCommand(Command itemSource, Command newItem)
        {
            newItem.menu_id = itemSource.menu_id;
            newItem.menu_id0 = itemSource.menu_id0;
            newItem.bar = itemSource.bar;
            newItem.bar2 = itemSource.bar2;
            newItem.short_bar = itemSource.short_bar;
            newItem.short_bar2 = itemSource.short_bar2;
            newItem.nh_menu = itemSource.nh_menu;
            newItem.left_menu = itemSource.left_menu;

            newItem.procedure = itemSource.procedure;
            newItem.picture = itemSource.picture;

            newItem.Process_Pic = itemSource.Process_Pic;
            newItem.Process_Pic2 = itemSource.Process_Pic2;
            newItem.Process_Pic3 = itemSource.Process_Pic3;
            newItem.Process_Pic4 = itemSource.Process_Pic4;

            newItem.Color_Menu = itemSource.Color_Menu;
            newItem.Color = itemSource.Color;

            newItem.Stt = itemSource.Stt;

        }

    }

}
