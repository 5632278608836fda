/*
 * Fills the window's status, count, path and date labels from the connection string, registry-info
 * table, license table and app settings, then handles the graphic menu's popup. Mouse moves are
 * throttled to one check per 100 ms. Each check samples the hot-spot map pixel under the pointer
 * and closes the popup when the pointer leaves it and reaches a new colour or leaves the image. A
 * found hot spot records its colour in highlightColor, which later moves compare against, and
 * fills activeSession with the allowed commands.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Launcher
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        private void LoadConnectionSettings()
        {
            string connectionString = JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING;

            // Each semicolon-separated pair is split on '='. The key is upper-cased and trimmed
            // before it is compared with the resource strings.
            foreach (string item in connectionString.Split(';'))
            {
                string key = item.Split('=')[0].ToUpper().Trim();

                if (key == StringResources.Get(9790))
                {
                    string server = item.Split('=')[1].Trim();
                    // Drops any port after the comma, then keeps only the segment after the last
                    // backslash. For example, "srv\\SQL1,1433" becomes "SQL1"; the tooltip keeps
                    // the full value.
                    string host = server.Split(',')[0];
                    string[] hostParts = host.Split('\\');
                    host = hostParts[hostParts.Length - 1];

                    // Picks one of two resource prefixes depending on whether M_LAN equals
                    // resource 1268; the same choice is made for every label below.
                    statusText.Text = ((JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) ? StringResources.Get(9869) : StringResources.Get(9844)) + host;
                    statusText.ToolTip = server;
                }
                else if (key == StringResources.Get(9813))
                {
                    elapsedText.Text = ((JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) ? StringResources.Get(9917) : StringResources.Get(9896)) + item.Split('=')[1].Trim();
                    elapsedText.ToolTip = elapsedText.Text;
                }
            }

            // Defaults to 3, but int.TryParse sets limit to 0 if the cell does not parse. Only the
            // fifteenth row (index 14) is read, and only when the table has more than 14 rows.
            int limit = 3;
            DataTable menuTable = JalroTra.StartupBase.SysObj.GetRegInfo();
            if (menuTable != null && menuTable.Rows.Count > 14)
                int.TryParse(menuTable.Rows[14][StringResources.Get(5987)].ToString(), out limit);

            countLabel.Text = string.Format((JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) ? StringResources.Get(9973) : StringResources.Get(9942),
                limit,
                JalroTra.StartupBase.SysObj.UserInfo.Rows[0][StringResources.Get(10002)].ToString().Trim());

            string license = ((JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) ? StringResources.Get(10040) : StringResources.Get(10021))
                + StartupApplication.LicenseTable.Rows[0][StringResources.Get(6175)].ToString().Trim();
            // The prefix becomes part of the first dot-separated element. The date is the third
            // element when there are at least three.
            string[] licenseParts = license.Split('.');

            // Keeps the elements that pass IsNotStatusTwo and rejoins them with resource 2142.
            string path = string.Join(StringResources.Get(2142), licenseParts.Where(IsNotStatusTwo).ToArray());
            string date = "";
            if (licenseParts.Length > 2)
                date = licenseParts[2];

            string pathSuffix = ConfigurationManager.AppSettings[StringResources.Get(10063)].ToString().Trim();
            // A non-empty app setting is appended between resources 10086 and 10091; the date
            // suffix below works the same way.
            if (pathSuffix != "")
                path = path + StringResources.Get(10086) + pathSuffix + StringResources.Get(10091);

            string dateSuffix = ConfigurationManager.AppSettings[StringResources.Get(10094)].ToString().Trim();
            if (dateSuffix != "")
                date = date + StringResources.Get(10086) + dateSuffix + StringResources.Get(10091);

            pathLabel.Text = path;

            // The date line is shown only when a third element exists; otherwise it is collapsed.
            if (licenseParts.Length > 2)
                dateText2.Text = ((JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) ? StringResources.Get(10156) : StringResources.Get(10123)) + date;
            else
                dateText2.Visibility = Visibility.Collapsed;

            if (SystemParameters.PrimaryScreenWidth < this.Width)
                this.Width = SystemParameters.PrimaryScreenWidth;
        }

        /// <summary>
        /// Recursive hit test. It is true when the pointer is inside this item (left and top edges
        /// excluded) or inside any descendant. Each child is cast, so every child must be a
        /// MenuItem.
        /// </summary>
        private bool CheckInItem(MenuItem it, MouseEventArgs e)
        {
            bool bResult = false;
            Point ptMouseInBTN = e.GetPosition(it);

            if (ptMouseInBTN.X > 0 && ptMouseInBTN.Y > 0 && ptMouseInBTN.X <= it.ActualWidth && ptMouseInBTN.Y <= it.ActualHeight)
                return true;

            foreach (var m in it.Items)
            {
                MenuItem smi = (MenuItem)m;
                bResult = bResult || CheckInItem(smi, e);
            }
 
            return bResult;
        }

        #region Mouse 개별 메뉴 핸들러

        private void cm_MouseMove(object sender, MouseEventArgs e)
        {
            bool bExist = false;
            Point ptOffset = new Point();

            currentMoveTime = DateTime.Now;
            TimeSpan m = currentMoveTime - lastMoveTime;

            // lastMoveTime is updated only at the end of a full pass. A pointer inside the popup
            // therefore skips the update, and the next move is checked again at once.
            if (m.TotalMilliseconds > 100)
            {
                try
                {
                    //메뉴 칼라 관련
                    Point pt = e.GetPosition(activeSession);

                    // Maps displayed coordinates to source pixels. For example, a 800-pixel-wide
                    // source shown 400 wide gives a ratio of 2, so pointer x 150 samples pixel
                    // 300.
                    double iScaleRateWidth = GraphicMenu.Source.Width / GraphicMenu.ActualWidth;
                    double iScaleRateHeight = GraphicMenu.Source.Height / GraphicMenu.ActualHeight;

                    Point ptControl = e.GetPosition(GraphicMenu);
                    System.Drawing.Bitmap oriBMap = imageHelper.convertBitmap(GraphicMenu.HotSpotMap.Source as System.Windows.Media.Imaging.BitmapSource);
                    ptOffset.X = ptControl.X * iScaleRateWidth;
                    ptOffset.Y = ptControl.Y * iScaleRateHeight;

                    if (pt.X < 0 || pt.Y < 0 || pt.X > activeSession.ActualWidth || pt.Y > activeSession.ActualHeight)
                        bExist = false;
                    else
                        bExist = true;

                    foreach (var m1 in activeSession.Items)
                    {
                        MenuItem smi = (MenuItem)m1;
                        bExist = bExist || CheckInItem(smi, e);
                    }

                    // While the pointer is over the popup or any nested item, the popup stays
                    // open.
                    if (bExist == true)
                    {
                        oriBMap.Dispose();
                        return;
                    }

                    if (ptOffset.X > 0 && ptOffset.Y > 0 && ptOffset.X < oriBMap.Width && ptOffset.Y < oriBMap.Height)
                    {
                        System.Drawing.Color c = oriBMap.GetPixel((int)ptOffset.X, (int)ptOffset.Y);

                        // A colour different from the remembered hot spot means another region, so
                        // the popup closes and the new colour is remembered.
                        if (imageHelper.IsRGBMatch(c, highlightColor) == false)
                        {
                            // 거르기
                            // 주메뉴 닫기 
                            if (activeSession.IsOpen)
                                activeSession.IsOpen = false;

                            highlightColor = c;

                        }
                    }
                    else
                    {
                        activeSession.IsOpen = false;
                        highlightColor = System.Drawing.Color.Transparent;

                    }

                    oriBMap.Dispose();

                    lastMoveTime = DateTime.Now;
                }
                catch (Exception err)
                {
                    // Errors are only logged; lastMoveTime is not updated in that case.
                    Console.WriteLine(err);
                }
            }
        }

		private void IMGraphicMenu_HotSpotFound(object sender, HotSpotEventArgs e)
		{
			CommandFilter filter = new CommandFilter();
			filter.commandSource = e;

			// Resetting both times makes cm_MouseMove ignore moves for the next 100 ms.
			lastMoveTime = currentMoveTime = DateTime.Now;

			System.Windows.Media.Color sColor = e.Entry.Color;

			highlightColor = System.Drawing.Color.FromArgb(sColor.A, sColor.R, sColor.G, sColor.B);

			currentHotSpot = e.HotSpot;

			//팝업 메뉴가 있을때 처리
			if (string.IsNullOrEmpty(e.Entry.Command.procedure))
			{
				ApplyHighlight();

				IEnumerable<SmDefine.Command> lstMenu = commandSource.Where(filter.IsAllowedCommand);
				foreach (SmDefine.Command aMenu in lstMenu)
				{
					MenuItem pMenu = new MenuItem();
					// The header comes from bar or bar2, chosen by M_LAN; the command is kept in
					// Tag.
					pMenu.Header = ((JalroTra.StartupBase.M_LAN == StringResources.Get(1268)) ? aMenu.bar : aMenu.bar2);
					pMenu.Tag = aMenu;

					// Commands without a procedure get their sub-items from AddCommandItems using
					// menu_id.
					if (string.IsNullOrEmpty(aMenu.procedure))
						AddCommandItems(ref pMenu, aMenu.menu_id);

					activeSession.Items.Add(pMenu);
				}

				if (activeSession.Items.Count > 0)
					activeSession.IsOpen = true;
			}
		}

		#endregion
	}
}
