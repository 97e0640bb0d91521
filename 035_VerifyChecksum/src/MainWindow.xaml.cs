using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using ToolboxCommon;
using VerifyChecksum.Properties;

namespace VerifyChecksum
{
    /// <summary>
    /// Main window: hosts <see cref="VerifyPanel"/>, takes a file by drop or open dialog and runs <see cref="HashAlgorithms"/> on it
    /// </summary>
    public partial class MainWindow : ToolMainWindow
    {
        private HashAlgorithms _hash;

        public MainWindow() : base(PanelTypes.Drop)
        {
            InitializeComponent();
        }

        private VerifyPanel verifyPanel => getPanel<VerifyPanel>(PanelTypes.Drop);

        protected override void preparePanels(ToolPanelCollection panels)
        {
            var vp = new VerifyPanel();
            vp.OpenButtonPressed = onOpenButtonPressed;
            vp.dropFileCanvas.DropInitTxt = Strings.dropFile;
            vp.dropFileCanvas.CanvasAction = Strings.openFile;
            // The panel reports an algorithm change; the file shown, if any, is calculated again.
            vp.RecalculateHash += p => { if (p.FullFileName != null) calculate(p.FullFileName); };
            panels.add(PanelTypes.Drop, vp);
            panels.add(PanelTypes.About, new AboutPanel());
        }

        private void onOpenButtonPressed()
        {
            var dlg = new OpenFileDialog();
            if (dlg.ShowDialog().GetValueOrDefault())
                calculate(dlg.FileName);
        }

        /// <summary>
        /// Cancels a running calculation and starts a new one; results come on a pool thread and are
        /// shown on the UI thread only if they belong to the latest calculation.
        /// </summary>
        private void calculate(string path)
        {
            _hash?.cancel();
            verifyPanel.prepareUIForCalculations(path);
            _hash = new HashAlgorithms(path);
            _hash.CalculationCompleted += h => Utils.execInDispatcher(() => { if (h == _hash) verifyPanel.setResult(h.Result); });
            _hash.CalculationFailed += h => Utils.execInDispatcher(() => { if (h == _hash) verifyPanel.clearOldResult(); });
            _hash.start();
        }

        private void MainWindow_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Link : DragDropEffects.None;
            e.Handled = true;
        }

        private void MainWindow_Drop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length == 0 || !File.Exists(files[0]))
                return;
            showPanel(PanelTypes.Drop);
            calculate(files[0]);
        }

        protected override void OnClosed(EventArgs e)
        {
            _hash?.cancel();
            base.OnClosed(e);
        }
    }
}
