/*
 * Tests the drive cleaner's main form, scan dialog, scanner and classifiers against a temporary
 * folder tree that each test instance builds in its constructor and deletes in Dispose. The tree
 * holds files above, at and below a 1 MB threshold, plus a symbolic link to a subfolder. Scan
 * tests use it to check the strict threshold, largest-first order, and that a linked directory is
 * counted as skipped instead of being walked. UI tests click buttons and call SetProgress
 * directly, then read back labels, list rows and status text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
// Windows Forms wants its forms on one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace CDriveCleaner.Tests
{
    public sealed class CDriveFinderTests : IDisposable
    {
        /// <summary>
        /// Bytes in one mebibyte, 1024 × 1024. File sizes are multiples of it, so each file sits at
        /// a known point relative to the threshold.
        /// </summary>
        const long MB = 1048576;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own random folder
        /// under the temp path.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public CDriveFinderTests()
        {
            // Above, exactly at and below 1 MB, one match in a subfolder, and a symbolic link to that subfolder.
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            // SetLength gives each file an exact size without writing data. at.bin is exactly 1 MB
            // and is expected to be left out along with small.bin.
            Make("big.iso", 3 * MB); Make("at.bin", MB); Make("small.bin", MB / 2); Make(Path.Combine("sub", "clip.mp4"), 2 * MB);
            // Runs the external ln -s to make link point at sub, and waits so the link exists
            // before any scan. The scans then reach clip.mp4 only once, and link counts as one
            // skipped linked directory.
            Process.Start(new ProcessStartInfo("ln", "-s \"" + Path.Combine(root, "sub") + "\" \"" + Path.Combine(root, "link") + "\"") { UseShellExecute = false }).WaitForExit();
        }
        void Make(string name, long length) { using (var f = File.Create(Path.Combine(root, name))) f.SetLength(length); }
        public void Dispose() { File.Delete(Path.Combine(root, "link")); Directory.Delete(root, true); }

        [Fact]
        public void StartShowsHeaderFixedDrivesAndTheColouredUsedShare()
        {
            using (var form = new MainForm())
            {
                Assert.Equal("C 盘大文件查找器", form.Text);
                Assert.Contains(form.Controls.OfType<GradientPanel>(), p => p.Dock == DockStyle.Top && p.Height >= 130);
                Assert.Equal(DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed).Select(d => d.Name), form.drives.Items.Cast<DriveChoice>().Select(c => c.Root));
                Assert.Equal(0, form.drives.SelectedIndex);
                // Strips the prefix and the percent sign from the usage label to get the integer;
                // a label ending in 42% gives 42, which must pick the same colour as ForPercent.
                int percent = int.Parse(form.usage.Text.Replace("已用 ", "").TrimEnd('%'));
                Assert.InRange(percent, 0, 100);
                Assert.Equal(DiskUsageColor.ForPercent(percent), form.usage.ForeColor);
            }
        }

        [Fact]
        public void ScanListsOnlyFilesAboveTheThresholdLargestFirstWithStatus()
        {
            using (var form = new MainForm())
            {
                form.Show();
                // Adds the temp tree as an extra drive choice and selects it through the index
                // that Add returns.
                form.drives.SelectedIndex = form.drives.Items.Add(new DriveChoice { Root = root });
                // A threshold of 1 lists big.iso (3 MB) and clip.mp4 (2 MB), but not at.bin
                // (exactly 1 MB) or small.bin.
                form.size.Value = 1;
                form.scan.PerformClick();
                // Joins each row's subitems with pipes: path, size in MB to one decimal, last
                // write time to the minute, type and hint.
                var rows = form.list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
                string big = Path.Combine(root, "big.iso"), clip = Path.Combine(root, "sub", "clip.mp4");
                Assert.Equal(new[] {
                    big + "|3.0|" + File.GetLastWriteTime(big).ToString("yyyy-MM-dd HH:mm") + "|压缩/镜像|位置未知，先核实用途",
                    clip + "|2.0|" + File.GetLastWriteTime(clip).ToString("yyyy-MM-dd HH:mm") + "|视频|位置未知，先核实用途" }, rows);
                Assert.Equal("扫描完成：找到 2 个文件，跳过目录 0 个、链接目录 1 个、文件 0 个", form.status.Text);
            }
        }

        [Fact]
        public void CancelIsRaisedOnceAndThePartialResultIsMarked()
        {
            using (var dialog = new ScanDialog("T盘", 1))
            using (var form = new MainForm())
            using (var cancellation = new CancellationTokenSource())
            {
                int raised = 0; dialog.CancelRequested += delegate { raised++; cancellation.Cancel(); };
                dialog.Show();
                var button = dialog.Controls.OfType<Button>().Single();
                // Two clicks must raise CancelRequested only once.
                button.PerformClick(); button.PerformClick();
                Assert.Equal(1, raised);
                // The token is already cancelled before Scan starts, so the result must be flagged
                // Cancelled.
                var result = Scanner.Scan(root, MB, cancellation.Token, null);
                Assert.True(result.Cancelled);
                form.ShowResult(result);
                Assert.StartsWith("扫描已取消", form.status.Text);
            }
        }

        [Fact]
        public void ProgressShowsAMatchKeepsItOnAPlainReportAndIgnoresReportsAfterDisposal()
        {
            var dialog = new ScanDialog("T盘", 1);
            var labels = dialog.Controls.OfType<Label>().ToList();
            Func<string, bool> shows = text => labels.Any(l => l.Text == text);
            // 1572864 bytes is 1.5 × 1048576, shown as 1.5 MB.
            dialog.SetProgress(new ScanProgress { Count = 1, Checked = 5, CurrentDirectory = "/d", Path = "/d/a.iso", Size = 1572864 });
            // A report without Path updates the count and directory, but must leave the last match
            // and its size on screen.
            dialog.SetProgress(new ScanProgress { Count = 1, Checked = 9, CurrentDirectory = "/e" });
            Assert.True(shows("最近找到：/d/a.iso") && shows("大小：1.5 MB") && shows("已检查 9 个文件") && shows("当前目录：/e"));
            dialog.Dispose();
            // After Dispose, SetProgress must neither throw nor change the labels.
            dialog.SetProgress(new ScanProgress { Count = 2, Checked = 12, CurrentDirectory = "/f" });
            Assert.False(shows("已找到 2 个文件"));
        }

        /// <summary>
        /// Unlike Progress&lt;T&gt;, this stores each report synchronously and in order, so the
        /// last one can be checked as soon as Scan returns.
        /// </summary>
        sealed class Reports : List<ScanProgress>, IProgress<ScanProgress> { public void Report(ScanProgress value) { Add(value); } }

        [Fact]
        public void ScannerReportsEachMatchAndSkipsALinkedRootWithoutFollowingIt()
        {
            var reports = new Reports();
            var result = Scanner.Scan(root, MB, CancellationToken.None, reports);
            Assert.Equal(result.Files.Select(f => f.Path).OrderBy(p => p), reports.Where(r => r.Path != null).Select(r => r.Path).OrderBy(p => p));
            Assert.True(reports.Last().Path == null && reports.Last().Count == 2);
            // Scanning the link itself, even with threshold 0, must list nothing and count the
            // root as one skipped linked directory.
            var linked = Scanner.Scan(Path.Combine(root, "link"), 0, CancellationToken.None, null);
            Assert.True(linked.Files.Count == 0 && linked.SkippedReparseDirectories == 1);
        }

        [Fact]
        public void TypeNamesKnownGroupsAndOtherwiseTheLowercasedExtension()
        {
            // Known extensions match regardless of case, others come back lowercased, and a name
            // without an extension gets its own label.
            Assert.Equal(new[] { "程序文件", "压缩/镜像", "视频", "虚拟磁盘", ".log", "无扩展名" },
                new[] { "a.EXE", "b.7z", "c.Mkv", "d.vhdx", "e.LOG", "f" }.Select(FileClassifier.Type));
        }

        [Fact]
        public void UsageColourChangesAtSeventyAndNinetyPercent()
        {
            // Each band boundary is checked on both sides: 69 and 70 differ, 89 and 90 differ, and
            // values inside a band give the same colour.
            Assert.Equal(DiskUsageColor.ForPercent(0), DiskUsageColor.ForPercent(69));
            Assert.NotEqual(DiskUsageColor.ForPercent(69), DiskUsageColor.ForPercent(70));
            Assert.Equal(DiskUsageColor.ForPercent(70), DiskUsageColor.ForPercent(89));
            Assert.NotEqual(DiskUsageColor.ForPercent(89), DiskUsageColor.ForPercent(90));
            Assert.Equal(DiskUsageColor.ForPercent(90), DiskUsageColor.ForPercent(100));
        }

        /// <summary>
        /// A path under both Windows and Program Files must get the system hint, and AppData under
        /// Users must get the program hint.
        /// </summary>
        [Fact]
        public void HintTestsSystemBeforeProgramAndAppDataBeforeUsers()
        {
            // On Linux a backslashed path has an empty root, so "Windows\\" and the like match at its start.
            Assert.Equal(new[] { "系统区域，先核实用途", "系统区域，先核实用途", "程序区域，先核实用途", "程序区域，先核实用途", "用户目录，先核实用途", "位置未知，先核实用途" },
                new[] { "/x/HIBERFIL.SYS", "Windows\\Program Files\\a.dll", "Program Files (x86)\\a.exe", "Users\\bob\\AppData\\Local\\a.tmp", "Users\\bob\\a.iso", "/home/bob/a.iso" }.Select(FileClassifier.Hint));
        }
    }
}
