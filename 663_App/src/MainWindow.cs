/*
 * Fills the window's status texts at startup from the default connection string, a
 * connection-control table and the version record, and drives a bitmap-based graphic menu from
 * mouse movement. Mouse checks run at most once per 100 ms: the colour of the mask-image pixel
 * under the pointer is compared with highlightColor, and a colour change or leaving the image
 * closes graphicMenu. A found hotspot stores its colour as highlightColor and rebuilds graphicMenu
 * from the commands keyed by the item's CommandUserInfo, nesting them recursively. highlightColor,
 * lastMoveTime and currentMoveTime are shared by the move and hotspot handlers.
 */
using System;
using System.Linq;
using JalroTra;
#pragma warning disable 1591

namespace App {

    public partial class MainWindow : System.Windows.Window {

        private void LoadStartupState() {
            var vDB = StartupBase.SysObj.DEFAULT_CONNECTION_STRING;
            // Each "key=value" segment is split on '='; only the two matching keys set a text,
            // with the value part appended. An empty trailing segment yields an empty key and
            // falls to default.
            foreach (string item in vDB.Split(';')) {
                switch ((item.Split('=')[0]).ToUpper().Trim()) {
                case "10.40.26.99,1433":
                    FirstInfoText.Text = (StartupBase.M_LAN == "TR" ? "Ýþ Yerimiz: Ýlan Üretim Tesisi" : "We are located in Ilan Production Facility") + (item.Split('=')[1]).Trim();
                    FirstInfoText.ToolTip = FirstInfoText.Text;
                    break;
                case "10.40.26.55,1433":
                    SecondInfoText.Text = (StartupBase.M_LAN == "TR" ? "Ýþ Yerimiz: Kavraz Üretim Tesisi" : "We are located in Kavraz Production Facility") + (item.Split('=')[1]).Trim();
                    SecondInfoText.ToolTip = SecondInfoText.Text;
                    break;
                default:
                    break;
                }
            }
            // vIndex stays 3 unless a fifteenth row exists; if that row's value does not parse,
            // TryParse sets it to 0.
            int vIndex = 3;
            var vSPUNCtr = DBCommand.GetPUNConnectionControl(StartupBase.SysObj);

            // More than 14 rows are required so that Rows[14] exists.
            if (vSPUNCtr != null && vSPUNCtr.Rows.Count > 14) {
                int.TryParse(vSPUNCtr.Rows[14][StringTable.ReadString(1255)].ToString(), out vIndex);
            }
            VersionText.Text = string.Format(StartupBase.M_LAN == "TR" ? StringTable.ReadString(6403) : StringTable.ReadString(6372), vIndex, StartupBase.SysObj.UserInfo.Rows[0][StringTable.ReadString(6432)].ToString().Trim());
            var vFileVersion = (StartupBase.M_LAN == "TR" ? StringTable.ReadString(6470) : StringTable.ReadString(6451)) + MainApplication.RecordTable.Rows[0][StringTable.ReadString(6493)].ToString().Trim();
            // The dot-separated parts feed both the filtered join below and ExtraText; if the
            // record holds "1.2.3", vSplitted[2] is "3", and the prefix text stays inside the
            // first part.
            var vSplitted = vFileVersion.Split('.');
            string vVersion = String.Join(StringTable.ReadString(5914), vSplitted.Where(IsNotLicensed).ToArray());
            // FindResource throws if the key is not found, so the resource must be defined for
            // startup to finish.
            var vSuffix = System.Windows.Application.Current.FindResource(StringTable.ReadString(6508)).ToString().Trim();
            if (vSuffix != "")
                vVersion = vVersion + StringTable.ReadString(6531) + vSuffix + StringTable.ReadString(6536);

            PathText.Text = vVersion;

            if (vSplitted.Length > 2)
                ExtraText.Text = (StartupBase.M_LAN == "TR" ? StringTable.ReadString(6572) : StringTable.ReadString(6539)) + vSplitted[2];
            else ExtraText.Visibility = System.Windows.Visibility.Collapsed;

            // CheckVersion runs only when the stored total version is lower than the application's
            // own.
            if (UpgradeService.TotalVersion < MainApplication.AppTotalVersion(this)) UpgradeService.CheckVersion(this, UpgradeService.TotalVersion);
        }

        /// <summary>
        /// True when the pointer lies inside this item (left and top edges exclusive, right and
        /// bottom inclusive) or, failing that, inside any descendant item, found by recursion.
        /// </summary>
        private bool CheckInItem(System.Windows.Controls.MenuItem it, System.Windows.Input.MouseEventArgs e) {
            var show = false;
            var position = e.GetPosition(it);
            var xf = position.X > 0.0 && position.Y > 0.0 && position.X <= it.ActualWidth && position.Y <= it.ActualHeight;
            if (xf) {
                show = true;
            } else {
                foreach (System.Windows.Controls.MenuItem c in it.Items) {
                    show = show || this.CheckInItem(c, e);
                }
            }
            return show;
        }

        private void cm_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            System.Windows.Point hotSpot = new System.Windows.Point();
            currentMoveTime = DateTime.Now;
            var span = currentMoveTime - lastMoveTime;
            // lastMoveTime advances only after a full check, so the early return while over the
            // menu lets the next move be checked at once.
            if (span.TotalMilliseconds > 100.0) {
                try {
                    var position = e.GetPosition(graphicMenu);
                    // Scale factors from displayed size to source pixels; a source 800 wide shown
                    // at 400 gives xf 2, so pointer x 150 samples pixel 300.
                    double xf = ((MenuRoot.Source.Width / MenuRoot.ActualWidth));
                    double yf = ((MenuRoot.Source.Height / MenuRoot.ActualHeight));
                    var p = e.GetPosition(MenuRoot);
                    var bm = graphicHitTester.ToBitmap(MenuRoot.MaskImage.Source as System.Windows.Media.Imaging.BitmapSource);
                    hotSpot.X = p.X * xf;
                    hotSpot.Y = p.Y * yf;
                    bool show = position.X >= 0.0 && position.Y >= 0.0 && position.X <= graphicMenu.ActualWidth &&
                        position.Y <= graphicMenu.ActualHeight;
                    foreach (System.Windows.Controls.MenuItem it in graphicMenu.Items) {
                        show = show || this.CheckInItem(it, e);
                    }
                    // While the pointer is over the open menu or any of its items, the menu is
                    // left as it is.
                    if (show) {
                        bm.Dispose();
                        return;
                    }
                    // Staying on the same colour keeps the menu open; a new colour closes it and
                    // becomes the one to compare against, and leaving the image resets the colour
                    // to Empty.
                    if (hotSpot.X > 0.0 && hotSpot.Y > 0.0 && hotSpot.X < bm.Width && hotSpot.Y < bm.Height) {
                        var pixel = bm.GetPixel((int)hotSpot.X, (int)hotSpot.Y);
                        if (graphicHitTester.AreColorsEqual(pixel, highlightColor) == false) {
                            if (graphicMenu.IsOpen)
                                graphicMenu.IsOpen = false;
                            highlightColor = pixel;
                        }
                    } else {
                        graphicMenu.IsOpen = false;
                        highlightColor = System.Drawing.Color.Empty;
                    }
                    lastMoveTime = DateTime.Now;
                    bm.Dispose();
                } catch (Exception k) {
                    Dx.Msg.Error(k);
                }
            }
        }

        #region HotSpot

        private void IMGraphicMenu_HotSpotFound(object sender, ColorSelectionEventArgs e) {
            // Setting both times makes the next move within 100 ms skip the pixel check.
            currentMoveTime = lastMoveTime = DateTime.Now;
            var cl = e.Item.Color;
            // Converted to System.Drawing.Color so it can be compared with bitmap pixels in
            // cm_MouseMove.
            highlightColor = System.Drawing.Color.FromArgb(cl.A, cl.R, cl.G, cl.B);
            selectedSelection = e.Selection;
            if (string.IsNullOrEmpty(e.Item.Command.CommandUserInfo) == false) {
                this.RefreshGraphicMenu();
                foreach (var xx in this.commands.Where(x => x.AttributeValue == e.Item.Command.CommandUserInfo)) {
                    // Turkish mode shows InnerText; other languages show AttributeValue.
                    var it = new System.Windows.Controls.MenuItem() { Header = StartupBase.M_LAN == "TR" ? xx.InnerText : xx.AttributeValue };
                    CommandMapper.MapperCommand(it, xx);
                    if (!string.IsNullOrEmpty(xx.CommandUserInfo)) this.BuildMenuItems(ref it, xx.CommandUserInfo);
                    graphicMenu.Items.Add(it);
                }
                // The menu opens only when at least one command matched.
                if (graphicMenu.Items.Count > 0)
                    graphicMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Adds one child item per command whose AttributeValue equals commandKey, and descends
        /// through each command's own CommandUserInfo to build deeper levels.
        /// </summary>
        private void BuildMenuItems(ref System.Windows.Controls.MenuItem parentItem, string commandKey) {
            foreach (var xx in this.commands.Where(x => x.AttributeValue == commandKey)) {
                var h = new System.Windows.Controls.MenuItem() { Header = StartupBase.M_LAN == "TR" ? xx.InnerText : xx.AttributeValue };
                CommandMapper.MapperCommand(h, xx);
                if (!string.IsNullOrEmpty(xx.CommandUserInfo)) this.BuildMenuItems(ref h, xx.CommandUserInfo);
                parentItem.Items.Add(h);
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
