/*
 * Finds files above a size limit on a fixed drive and lists them in a Windows Forms window.
 * MainForm lists the fixed drives, choosing C: when present. A scan opens a modal ScanDialog. Once
 * the dialog is shown, Scanner.Scan walks the drive on a thread-pool task and sends throttled
 * progress snapshots back to the dialog on the UI thread. When the task ends, a continuation
 * closes the dialog, and MainForm fills its ListView from the size-sorted ScanResult, using
 * FileClassifier for the type and hint columns. Cancelling sets a shared token that the scanner
 * checks between directories and between files, so partial results still come back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace CDriveCleaner
{
    /// <summary>
    /// One matching file, with its size and last write time read once during the scan and not
    /// refreshed afterwards.
    /// </summary>
    internal sealed class FileEntry
    {
        public string Path;
        public long Size;
        public DateTime Modified;
    }

    /// <summary>
    /// Filled only by Scanner.Scan on the worker task, and read by ShowResult once that task has
    /// completed.
    /// </summary>
    internal sealed class ScanResult
    {
        public readonly List<FileEntry> Files = new List<FileEntry>();
        /// <summary>
        /// A directory can fail in up to three separate try blocks, so this set removes the
        /// duplicates; it ignores case, as Windows paths do.
        /// </summary>
        public readonly HashSet<string> FailedDirectoryPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Counts distinct failed directories; it is raised only through MarkFailedDirectory.
        /// </summary>
        public int SkippedDirectories;
        public int SkippedReparseDirectories;
        public int SkippedFiles;
        public bool Cancelled;
    }

    /// <summary>
    /// A snapshot passed to the dialog; Path stays null for periodic reports and is set only when a
    /// new match is found.
    /// </summary>
    internal sealed class ScanProgress
    {
        public int Count;
        public long Checked;
        public string CurrentDirectory;
        public string Path;
        public long Size;
        public DateTime Modified;
    }

    internal static class FileClassifier
    {
        /// <summary>
        /// The extension is lower-cased, so ".EXE" and ".exe" map to the same label. Any extension
        /// outside the known groups is returned as it is, e.g. ".log", and a file with no extension
        /// gets a fixed label.
        /// </summary>
        public static string Type(string path)
        {
            string e = Path.GetExtension(path).ToLowerInvariant();
            if (e == ".exe" || e == ".dll" || e == ".sys") return "程序文件";
            if (e == ".zip" || e == ".rar" || e == ".7z" || e == ".iso") return "压缩/镜像";
            if (e == ".mp4" || e == ".mkv" || e == ".avi" || e == ".mov") return "视频";
            if (e == ".vhd" || e == ".vhdx") return "虚拟磁盘";
            return e.Length > 0 ? e : "无扩展名";
        }

        /// <summary>
        /// The rules are tested in order: system files by name or under Windows, System Volume
        /// Information or Recovery at the drive root, then program folders or any path containing
        /// \AppData\, then Users. So "D:\Users\x\AppData\big.bin" gets the program-area hint, not
        /// the user one. Each prefix ends in a backslash, so "C:\WindowsOld\a" does not count as
        /// the Windows folder.
        /// </summary>
        public static string Hint(string path)
        {
            string root = Path.GetPathRoot(path), name = Path.GetFileName(path);
            if (name.Equals("pagefile.sys",StringComparison.OrdinalIgnoreCase) || name.Equals("hiberfil.sys",StringComparison.OrdinalIgnoreCase) || name.Equals("swapfile.sys",StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "Windows\\",StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "System Volume Information\\",StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "Recovery\\",StringComparison.OrdinalIgnoreCase)) return "系统区域，先核实用途";
            if (path.StartsWith(root + "Program Files\\",StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "Program Files (x86)\\",StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "ProgramData\\",StringComparison.OrdinalIgnoreCase) || path.IndexOf("\\AppData\\",StringComparison.OrdinalIgnoreCase) >= 0) return "程序区域，先核实用途";
            if (path.StartsWith(root + "Users\\",StringComparison.OrdinalIgnoreCase)) return "用户目录，先核实用途";
            return "位置未知，先核实用途";
        }
    }
    /// <summary>
    /// Item stored in the drive combo box; the box shows the text from ToString.
    /// </summary>
    internal sealed class DriveChoice
    {
        public string Root;
        public override string ToString()
        {
            // Root is a drive name such as "C:\", so its first character is the drive letter.
            string name = char.ToUpperInvariant(Root[0]) + "盘";
            // TotalSize in bytes divided by 2^30 gives GB, e.g. 256060514304 bytes → 238.47 →
            // "238.5 GB". If the drive cannot be queried (for example, it is not ready), only the
            // letter is shown.
            try { return name + "  (" + (new DriveInfo(Root).TotalSize / 1073741824.0).ToString("0.0",CultureInfo.InvariantCulture) + " GB)"; }
            catch (Exception) { return name; }
        }
    }
    /// <summary>
    /// Header banner docked at the top of MainForm.
    /// </summary>
    internal sealed class GradientPanel : Panel
    {
        /// <summary>
        /// Fills the whole client area with a left-to-right wash from near-white to pale blue.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using (var wash = new System.Drawing.Drawing2D.LinearGradientBrush(ClientRectangle,System.Drawing.Color.FromArgb(248,252,255),System.Drawing.Color.FromArgb(229,242,255),System.Drawing.Drawing2D.LinearGradientMode.Horizontal))
                e.Graphics.FillRectangle(wash,ClientRectangle);
        }
        /// <summary>
        /// Draws a drive icon on a rounded tile at fixed pixel positions, then the title and
        /// subtitle to its right.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e); var g=e.Graphics; g.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var ink=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(13,34,64)))
            using (var muted=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(108,136,170)))
            using (var title=new System.Drawing.Font("Microsoft YaHei UI",23f,System.Drawing.FontStyle.Bold))
            using (var regular=new System.Drawing.Font("Microsoft YaHei UI",9f))
            {
                using (var drive=new System.Drawing.Drawing2D.GraphicsPath())
                using (var tile=RoundedRectangle(new System.Drawing.Rectangle(26,26,103,103),24))
                using (var tileBrush=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(224,240,255)))
                using (var blue=new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Rectangle(38,43,77,77),System.Drawing.Color.FromArgb(115,204,255),System.Drawing.Color.FromArgb(15,126,244),System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                using (var line=new System.Drawing.Pen(System.Drawing.Color.FromArgb(210,232,255),2f))
                using (var plate=RoundedRectangle(new System.Drawing.Rectangle(43,99,67,16),8))
                using (var plateBrush=new System.Drawing.SolidBrush(System.Drawing.Color.White))
                using (var accent=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0,111,232)))
                {
                    g.FillPath(tileBrush,tile);
                    // Four straight edges joined by Bezier corners outline the drive body,
                    // narrower at the top than at the bottom.
                    drive.StartFigure(); drive.AddBezier(55,43,52,43,50,45,49,49); drive.AddLine(49,49,38,96); drive.AddBezier(38,96,35,108,41,119,52,119); drive.AddLine(52,119,101,119); drive.AddBezier(101,119,112,119,117,109,114,98); drive.AddLine(114,98,102,49); drive.AddBezier(102,49,101,45,98,43,94,43); drive.CloseFigure();
                    g.FillPath(blue,drive); g.DrawPath(line,drive);
                    g.FillPath(plateBrush,plate); g.FillEllipse(accent,91,104,6,6); g.FillEllipse(accent,101,104,6,6);
                }
                g.DrawString("C 盘大文件查找器",title,ink,150,35);
                // Below 1250 pixels of width, the shorter subtitle is drawn.
                g.DrawString(ClientSize.Width<1250?"扫描磁盘中的大文件":"扫描磁盘中的大文件，查看位置并核实用途",regular,muted,153,91);
            }
        }
        /// <summary>
        /// Adds four quarter arcs of diameter 2*radius clockwise from the top-left corner;
        /// CloseFigure supplies the straight edges between them. A radius of 24 on the 103-pixel
        /// tile leaves 55-pixel straight edges. The caller must dispose the returned path.
        /// </summary>
        static System.Drawing.Drawing2D.GraphicsPath RoundedRectangle(System.Drawing.Rectangle rect,int radius)
        {
            var path=new System.Drawing.Drawing2D.GraphicsPath(); int diameter=radius*2;
            path.AddArc(rect.Left,rect.Top,diameter,diameter,180,90); path.AddArc(rect.Right-diameter,rect.Top,diameter,diameter,270,90);
            path.AddArc(rect.Right-diameter,rect.Bottom-diameter,diameter,diameter,0,90); path.AddArc(rect.Left,rect.Bottom-diameter,diameter,diameter,90,90); path.CloseFigure(); return path;
        }
    }
    internal static class DiskUsageColor
    {
        /// <summary>
        /// Under 70 percent gives green, 70 to 89 gives blue, and 90 or more gives red; e.g. 85 →
        /// blue.
        /// </summary>
        public static System.Drawing.Color ForPercent(int percent)
        {
            if (percent < 70) return System.Drawing.Color.FromArgb(39,181,110);
            if (percent < 90) return System.Drawing.Color.FromArgb(51,151,255);
            return System.Drawing.Color.FromArgb(235,77,77);
        }
    }
    internal static class Scanner
    {
        static void MarkFailedDirectory(ScanResult result, string dir)
        {
            // HashSet.Add returns false for a path already recorded, so a directory that fails
            // both enumerations is counted once.
            if (result.FailedDirectoryPaths.Add(dir)) result.SkippedDirectories++;
        }
        /// <summary>
        /// Walks the tree depth-first with an explicit stack instead of recursion. It keeps files
        /// strictly larger than threshold bytes and returns the list sorted largest first,
        /// including after a cancellation.
        /// </summary>
        public static ScanResult Scan(string root, long threshold, CancellationToken cancellation, IProgress<ScanProgress> progress)
        {
            var result = new ScanResult();
            var directories = new Stack<string>();
            var watch = Stopwatch.StartNew();
            // Starting at -250 makes the first check, at about 0 ms elapsed, pass at once, so the
            // dialog gets a report straight away.
            long lastReport = -250;
            long checkedFiles = 0;
            directories.Push(root);

            while (directories.Count > 0)
            {
                // A cancellation here keeps everything found so far.
                if (cancellation.IsCancellationRequested) { result.Cancelled = true; break; }
                string dir = directories.Pop();
                // Limits these periodic reports to about four per second.
                if (progress != null && watch.ElapsedMilliseconds - lastReport >= 250)
                {
                    progress.Report(new ScanProgress { Count = result.Files.Count, Checked = checkedFiles, CurrentDirectory = dir });
                    lastReport = watch.ElapsedMilliseconds;
                }

                try
                {
                    // Junctions and symbolic links to directories are not followed, so the walk
                    // cannot enter another tree or loop; they are counted apart from failures. The
                    // root itself also passes through this check.
                    if ((File.GetAttributes(dir) & FileAttributes.ReparsePoint) != 0) { result.SkippedReparseDirectories++; continue; }
                }
                catch (IOException) { MarkFailedDirectory(result, dir); continue; }
                catch (UnauthorizedAccessException) { MarkFailedDirectory(result, dir); continue; }
                catch (SecurityException) { MarkFailedDirectory(result, dir); continue; }

                // Subdirectories are pushed before this directory's files are read, and a failure
                // here still lets the file listing below be tried. The enumeration is lazy, so
                // children pushed before an exception stay on the stack.
                try { foreach (string child in Directory.EnumerateDirectories(dir)) directories.Push(child); }
                catch (IOException) { MarkFailedDirectory(result, dir); }
                catch (UnauthorizedAccessException) { MarkFailedDirectory(result, dir); }
                catch (SecurityException) { MarkFailedDirectory(result, dir); }

                try
                {
                    // Files already handled before an enumeration exception stay in the result;
                    // the exception only marks the directory as failed.
                    foreach (string file in Directory.EnumerateFiles(dir))
                    {
                        // This break leaves only the file loop; the outer loop's own check then
                        // ends the walk.
                        if (cancellation.IsCancellationRequested) { result.Cancelled = true; break; }
                        checkedFiles++;
                        try
                        {
                        var info = new FileInfo(file);
                        // Reparse-point files are skipped without being counted. The comparison is
                        // strict, so with 500 MB (524288000 bytes) a file of exactly that size is
                        // left out.
                        if ((info.Attributes & FileAttributes.ReparsePoint) == 0 && info.Length > threshold)
                        {
                            result.Files.Add(new FileEntry { Path = file, Size = info.Length, Modified = info.LastWriteTime });
                            if (progress != null) progress.Report(new ScanProgress { Count = result.Files.Count, Checked = checkedFiles, CurrentDirectory = dir, Path = file, Size = info.Length, Modified = info.LastWriteTime });
                            // Resetting the timer after a match report stops a periodic report
                            // from following it at once.
                            lastReport = watch.ElapsedMilliseconds;
                        }
                        }
                        catch (IOException) { result.SkippedFiles++; }
                        catch (UnauthorizedAccessException) { result.SkippedFiles++; }
                        catch (SecurityException) { result.SkippedFiles++; }
                        // Checking inside the file loop keeps the dialog updating while one very
                        // large directory is read.
                        if (progress != null && watch.ElapsedMilliseconds - lastReport >= 250)
                        {
                            progress.Report(new ScanProgress { Count = result.Files.Count, Checked = checkedFiles, CurrentDirectory = dir });
                            lastReport = watch.ElapsedMilliseconds;
                        }
                    }
                }
                catch (IOException) { MarkFailedDirectory(result, dir); }
                catch (UnauthorizedAccessException) { MarkFailedDirectory(result, dir); }
                catch (SecurityException) { MarkFailedDirectory(result, dir); }
            }

            // Orders by size, largest first; List.Sort is not stable, so files of equal size may
            // appear in any order.
            result.Files.Sort(delegate(FileEntry a, FileEntry b) { return b.Size.CompareTo(a.Size); });
            // A final report with the root as the current directory, so the counts end up
            // complete.
            if (progress != null) progress.Report(new ScanProgress { Count = result.Files.Count, Checked = checkedFiles, CurrentDirectory = root });
            return result;
        }
    }
    /// <summary>
    /// Modal progress window with no control box, so code has to close it; MainForm closes it when
    /// the scan task finishes.
    /// </summary>
    internal sealed class ScanDialog : Form
    {
        readonly Label countLabel,checkedLabel,directoryLabel,elapsedLabel,pathLabel,sizeLabel;
        readonly ToolTip pathTip = new ToolTip();
        readonly Button cancel;
        readonly ProgressBar activity;
        readonly System.Windows.Forms.Timer clock;
        readonly Stopwatch watch = new Stopwatch();
        /// <summary>
        /// Can be raised at most once, because the button disables itself on the first click.
        /// </summary>
        public event EventHandler CancelRequested;
        public ScanDialog(string driveName, decimal mb)
        {
            Text="正在扫描"; Font=new System.Drawing.Font("Microsoft YaHei UI",9); ClientSize=new System.Drawing.Size(520,286); FormBorderStyle=FormBorderStyle.FixedDialog; StartPosition=FormStartPosition.CenterParent; MaximizeBox=false; MinimizeBox=false; ControlBox=false;
            Controls.Add(new Label{ Text="全力扫描文件中，请等待......",Font=new System.Drawing.Font("Microsoft YaHei UI",12,System.Drawing.FontStyle.Bold),Location=new System.Drawing.Point(22,17),AutoSize=true});
            Controls.Add(new Label{ Text=driveName+" · 大于 "+mb+" MB",Location=new System.Drawing.Point(24,54),AutoSize=true});
            activity=new ProgressBar{ Location=new System.Drawing.Point(24,82),Size=new System.Drawing.Size(472,16),Style=ProgressBarStyle.Marquee,MarqueeAnimationSpeed=25}; Controls.Add(activity);
            countLabel=new Label{ Text="已找到 0 个文件",Location=new System.Drawing.Point(24,109),Size=new System.Drawing.Size(470,25)}; Controls.Add(countLabel);
            checkedLabel=new Label{ Text="已检查 0 个文件",Location=new System.Drawing.Point(24,135),Size=new System.Drawing.Size(220,24)}; Controls.Add(checkedLabel);
            elapsedLabel=new Label{Text="用时 00:00:00",Location=new System.Drawing.Point(310,135),Size=new System.Drawing.Size(186,24)}; Controls.Add(elapsedLabel);
            directoryLabel=new Label{ Text="当前目录：等待扫描…",Location=new System.Drawing.Point(24,162),Size=new System.Drawing.Size(472,24),AutoEllipsis=true}; Controls.Add(directoryLabel);
            pathLabel=new Label{ Text="最近找到：等待结果…",Location=new System.Drawing.Point(24,190),Size=new System.Drawing.Size(472,24),AutoEllipsis=true}; Controls.Add(pathLabel);
            sizeLabel=new Label{ Text="大小：—",Location=new System.Drawing.Point(24,217),Size=new System.Drawing.Size(350,24)}; Controls.Add(sizeLabel);
            // The dialog stays open after a click; it closes only when the scan actually returns.
            cancel=new Button{Text="取消",Location=new System.Drawing.Point(410,244),Size=new System.Drawing.Size(86,30)}; cancel.Click+=delegate{ cancel.Enabled=false; cancel.Text="取消中"; if(CancelRequested!=null) CancelRequested(this,EventArgs.Empty); }; Controls.Add(cancel);
            // Ticks on the UI thread every second. The "hh" format shows only the hours part of
            // the TimeSpan, without days.
            clock=new System.Windows.Forms.Timer(); clock.Interval=1000; clock.Tick+=delegate{ elapsedLabel.Text="用时 "+watch.Elapsed.ToString("hh\\:mm\\:ss"); };
            // The stopwatch starts on Shown, when the scan task is also started. On disposal the
            // timer is stopped and released together with the tooltip.
            Shown+=delegate{ watch.Start(); clock.Start(); }; Disposed+=delegate{ clock.Stop(); clock.Dispose(); pathTip.Dispose(); };
        }
        /// <summary>
        /// Runs on the UI thread through Progress&lt;T&gt;. The IsDisposed guard drops reports
        /// still queued after the dialog has closed. Reports without a Path update only the
        /// counters and directory, so the last match stays on screen. 1572864000 bytes shows as
        /// "1500.0 MB".
        /// </summary>
        public void SetProgress(ScanProgress value)
        {
            if (IsDisposed) return;
            countLabel.Text="已找到 "+value.Count+" 个文件"; checkedLabel.Text="已检查 "+value.Checked.ToString("N0")+" 个文件"; directoryLabel.Text="当前目录："+value.CurrentDirectory; pathTip.SetToolTip(directoryLabel,value.CurrentDirectory);
            if(value.Path!=null){ pathLabel.Text="最近找到："+value.Path; pathTip.SetToolTip(pathLabel,value.Path); sizeLabel.Text="大小："+(value.Size/1048576.0).ToString("0.0",CultureInfo.InvariantCulture)+" MB"; }
        }
    }
    internal sealed class MainForm : Form
    {
        internal readonly ComboBox drives;
        internal readonly Label usage,status;
        internal readonly NumericUpDown size;
        internal readonly Button scan;
        internal readonly ListView list;
        public MainForm()
        {
            Text="C 盘大文件查找器"; Font=new System.Drawing.Font("Microsoft YaHei UI",9); ClientSize=new System.Drawing.Size(1100,660); StartPosition=FormStartPosition.CenterScreen;
            // Docking is laid out from the last control added to the first. The header added last
            // therefore sits at the very top, with the toolbar under it, the status line at the
            // bottom, and the list filling what remains.
            list=new ListView{ Dock=DockStyle.Fill,View=View.Details,FullRowSelect=true,GridLines=true}; list.Columns.Add("路径",520); list.Columns.Add("大小 (MB)",90,HorizontalAlignment.Right); list.Columns.Add("修改时间",130); list.Columns.Add("类型",90); list.Columns.Add("提示",200); Controls.Add(list);
            status=new Label{ Text="选择磁盘和大小后开始扫描",Dock=DockStyle.Bottom,Height=28,TextAlign=System.Drawing.ContentAlignment.MiddleLeft,Padding=new Padding(8,0,0,0)}; Controls.Add(status);
            var bar=new Panel{ Dock=DockStyle.Top,Height=48}; Controls.Add(bar);
            bar.Controls.Add(new Label{ Text="磁盘",Location=new System.Drawing.Point(24,15),AutoSize=true});
            drives=new ComboBox{ DropDownStyle=ComboBoxStyle.DropDownList,Location=new System.Drawing.Point(64,11),Size=new System.Drawing.Size(200,25)}; bar.Controls.Add(drives);
            usage=new Label{ Location=new System.Drawing.Point(276,15),Size=new System.Drawing.Size(110,22),Font=new System.Drawing.Font("Microsoft YaHei UI",9,System.Drawing.FontStyle.Bold)}; bar.Controls.Add(usage);
            bar.Controls.Add(new Label{ Text="大于",Location=new System.Drawing.Point(400,15),AutoSize=true});
            // The limit is in MB, from the default minimum of 0 up to 1048576 MB (1 TB).
            size=new NumericUpDown{ Maximum=1048576,Value=500,Location=new System.Drawing.Point(440,11),Size=new System.Drawing.Size(90,25)}; bar.Controls.Add(size);
            bar.Controls.Add(new Label{ Text="MB",Location=new System.Drawing.Point(536,15),AutoSize=true});
            scan=new Button{ Text="开始扫描",Location=new System.Drawing.Point(580,9),Size=new System.Drawing.Size(96,30)}; scan.Click+=delegate{ Scan(); }; bar.Controls.Add(scan);
            Controls.Add(new GradientPanel{ Dock=DockStyle.Top,Height=150});
            // Hooked up before the items are added, so selecting the default drive below already
            // fills the usage label.
            drives.SelectedIndexChanged+=delegate{ ShowUsage(); };
            foreach (DriveInfo d in DriveInfo.GetDrives()) if (d.DriveType==DriveType.Fixed) drives.Items.Add(new DriveChoice{ Root=d.Name });
            // C: is chosen when it exists; otherwise the line below falls back to the first fixed
            // drive.
            foreach (DriveChoice c in drives.Items) if (c.Root.Equals("C:\\",StringComparison.OrdinalIgnoreCase)) drives.SelectedItem=c;
            if (drives.SelectedIndex<0 && drives.Items.Count>0) drives.SelectedIndex=0;
        }
        void ShowUsage()
        {
            // A drive that is not ready shows no percent.
            usage.Text=""; var d=new DriveInfo(((DriveChoice)drives.SelectedItem).Root); if (!d.IsReady) return;
            // Multiplying before dividing, in long arithmetic, keeps precision, and the cast
            // truncates. For example, 500 GB total with 120 GB free gives 380*100/500 = 76, which
            // shows in blue.
            int percent=(int)((d.TotalSize-d.TotalFreeSpace)*100/d.TotalSize);
            usage.Text="已用 "+percent+"%"; usage.ForeColor=DiskUsageColor.ForPercent(percent);
        }
        /// <summary>
        /// Runs the whole scan modally. The token source and dialog are disposed only after the
        /// result has been shown.
        /// </summary>
        void Scan()
        {
            var choice=drives.SelectedItem as DriveChoice; if (choice==null) return;
            // work is assigned inside the Shown handler and read after ShowDialog returns.
            decimal mb=size.Value; Task<ScanResult> work=null;
            using (var cancellation=new CancellationTokenSource())
            using (var dialog=new ScanDialog(choice.ToString(),mb))
            {
                // Created on the UI thread, so each Report from the worker is posted back to this
                // thread before SetProgress runs.
                var progress=new Progress<ScanProgress>(dialog.SetProgress);
                dialog.CancelRequested+=delegate{ cancellation.Cancel(); };
                // The scan starts once the dialog is shown, and its end closes the dialog on the UI thread.
                dialog.Shown+=delegate{ work=Task.Run(() => Scanner.Scan(choice.Root,(long)(mb*1048576),cancellation.Token,progress)); work.ContinueWith(delegate{ dialog.Close(); },TaskScheduler.FromCurrentSynchronizationContext()); };
                // Runs a nested message loop until the continuation closes the dialog.
                dialog.ShowDialog(this);
                // Result does not wait here, since the dialog closes only from the continuation
                // that runs after the task has finished.
                ShowResult(work.Result);
            }
        }
        /// <summary>
        /// BeginUpdate and EndUpdate suspend redrawing while the list is cleared and refilled. Rows
        /// follow the scanner's largest-first order.
        /// </summary>
        internal void ShowResult(ScanResult result)
        {
            list.BeginUpdate(); list.Items.Clear();
            // Size is shown in MB with one decimal in invariant format, next to the local last
            // write time and the two classifier columns.
            foreach (FileEntry f in result.Files) list.Items.Add(new ListViewItem(new[]{ f.Path,(f.Size/1048576.0).ToString("0.0",CultureInfo.InvariantCulture),f.Modified.ToString("yyyy-MM-dd HH:mm"),FileClassifier.Type(f.Path),FileClassifier.Hint(f.Path)}));
            list.EndUpdate();
            // The prefix depends on Cancelled, and the counts report matches and the three kinds
            // of skipped entries.
            status.Text=(result.Cancelled?"扫描已取消，以下为部分结果：":"扫描完成：")+"找到 "+result.Files.Count+" 个文件，跳过目录 "+result.SkippedDirectories+" 个、链接目录 "+result.SkippedReparseDirectories+" 个、文件 "+result.SkippedFiles+" 个";
        }
    }
    internal static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment for its COM-based parts, such as common
        /// dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Both calls must come before any window is created.
            Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
