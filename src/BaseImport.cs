using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Threading;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// The import options the host chose: what to import, type colours and display settings.
    /// </summary>
    public struct ImportSelectionResult
    {
        public bool UseOptions;
        public bool UseLayerColor;
        public bool ImportBolts;
        public bool ImportCleats;
        public bool ImportMembers;
        public bool ImportPlates;
        public bool ImportWelds;
        public bool ImportClashes;
        public bool ImportGrids;
        public bool ImportAnnotations;
        public bool ImportEUAs;
        public bool ImportFileAttachments;
        public bool DisplayAxes;
        public bool DisplayModelGrid;
        public bool DisplayClashes;
        public bool DisplayClipPlanes;
        public bool DisplayGroundPlane;
        public bool DisplayShadows;
        public bool DisplayReflections;
        public bool DisplayTerrain;
        public bool DisplayLensFlare;
        public Color AxesColor;
        public Color GridColor;
        public Color EdgeColor;
        public Color BoltColor;
        public Color CleatColor;
        public Color MemberColor;
        public Color PlateColor;
        public Color WeldColor;
    }

    /// <summary>
    /// What an import's worker delivers: the document, or the error that stopped it (both null when cancelled).
    /// </summary>
    public class ImportResult
    {
        public string ErrorMessage;
        public StruWalkerDocument Document;
    }

    /// <summary>
    /// Reads a document on a background worker. The worker reports progress and delivers an ImportResult to
    /// RunWorkerCompleted.
    /// </summary>
    public abstract class BaseImport
    {
        protected BackgroundWorker mBackgroundWorker;
        protected ImportSelectionResult? mSelectionResult;
        protected bool mImportToExistingDocument;
        protected bool mExcludeBolts;
        protected bool mExcludeWelds;
        private Thread mWorkerThread;

        protected BaseImport(bool importToExistingDocument)
            : this(importToExistingDocument, false)
        {
        }

        /// <summary>
        /// No import here reads useAlternateImportHandling.
        /// </summary>
        protected BaseImport(bool importToExistingDocument, bool useAlternateImportHandling)
        {
            mImportToExistingDocument = importToExistingDocument;
            mBackgroundWorker = new ImportWorker { WorkerReportsProgress = true };
            mBackgroundWorker.DoWork += DoWork;
        }

        public ImportWorker BackgroundWorker
        {
            get { return (ImportWorker)mBackgroundWorker; }
        }

        /// <summary>
        /// The import options, set before the read; null imports everything.
        /// </summary>
        public ImportSelectionResult? SelectionResult
        {
            get { return mSelectionResult; }
            set { mSelectionResult = value; }
        }

        /// <summary>
        /// Aborts the running read; its result then has no document and no error.
        /// </summary>
        public void Cancel()
        {
            Thread thread = mWorkerThread;
            if (thread != null)
            {
                thread.Abort();
            }
        }

        protected abstract StruWalkerModel LoadModel();

        /// <summary>
        /// Runs on the worker thread; by default a new document holding the one model LoadModel reads.
        /// </summary>
        protected virtual StruWalkerDocument LoadDocument()
        {
            StruWalkerDocument document = new StruWalkerDocument();
            document.AddModel(LoadModel());
            return document;
        }

        /// <summary>
        /// Gives the model's system attribute definitions their display names: the key in words, "MemberNumber"
        /// becomes "Member Number".
        /// </summary>
        protected void LocaliseAttributeStrings(StruWalkerModel model)
        {
            foreach (AttributeDefinition definition in model.AttributeDefinitions)
            {
                if (definition.Key != null)
                {
                    definition.Name = Regex.Replace(definition.Key, "(?<=[a-z])(?=[A-Z])", " ");
                }
            }
        }

        /// <summary>
        /// Copies the solid into a numX by numY pattern, pitchX apart along its x axis and pitchY along its y axis.
        /// </summary>
        protected void ReplicateSolid(BrepSolid solid, int numX, int numY, double pitchX, double pitchY, out BrepSolid result)
        {
            result = new BrepSolid();
            for (int x = 0; x < numX; ++x)
            {
                for (int y = 0; y < numY; ++y)
                {
                    BrepSolid copy = solid.Clone();
                    copy.Transform(Matrix4.TranslationMatrix(new Vector3(x * pitchX, y * pitchY, 0.0)));
                    result.MoveLumps(copy);
                }
            }
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            ImportResult result = new ImportResult();
            mWorkerThread = Thread.CurrentThread;
            try
            {
                result.Document = LoadDocument();
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
            }
            finally
            {
                mWorkerThread = null;
            }
            e.Result = result;
        }
    }

    /// <summary>
    /// The worker of an import. It stays busy until its RunWorkerCompleted handlers have run, so a caller that polls
    /// IsBusy sees what they set.
    /// </summary>
    public class ImportWorker : BackgroundWorker
    {
        private volatile bool mCompleting;

        public new bool IsBusy
        {
            get { return mCompleting || base.IsBusy; }
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            mCompleting = true;
            base.OnDoWork(e);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            try
            {
                base.OnRunWorkerCompleted(e);
            }
            finally
            {
                mCompleting = false;
            }
        }
    }

    /// <summary>
    /// Writes a document out.
    /// </summary>
    public abstract class BaseExport
    {
        /// <summary>
        /// True when the document was written.
        /// </summary>
        public abstract bool ExportDocument();
    }

    /// <summary>
    /// The renderer registry: a renderer registers itself when it is made.
    /// </summary>
    public class Render
    {
        private static Render sImplementation;

        protected Render()
        {
            sImplementation = this;
        }

        public static bool HasImpl()
        {
            return sImplementation != null;
        }
    }
}
