using System;
using System.IO;
using StruMIS.BIMReview.Interop.IFC;
using TALLENEX.Applications.StruWalker.Controls.IFC;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Reads an IFC file (STEP physical file) into a model with the converter of the schema its header names.
    /// </summary>
    public class IfcImport : BaseImport
    {
        private string mIfcFilePath;

        public IfcImport(string ifcFilePath, bool importToExistingDocument)
            : base(importToExistingDocument)
        {
            mIfcFilePath = ifcFilePath;
        }

        /// <summary>
        /// Starts reading the file on the worker.
        /// </summary>
        public void AsynchronousRead()
        {
            mBackgroundWorker.RunWorkerAsync();
        }

        protected override StruWalkerModel LoadModel()
        {
            StepFile file = new StepFile(mIfcFilePath);
            StruWalkerModel model = new StruWalkerModel(StruWalkerModel.ModelSource.Physical);
            model.Name = Path.GetFileNameWithoutExtension(mIfcFilePath);

            IfcConverter converter;
            switch ((file.Schema ?? string.Empty).ToUpperInvariant())
            {
                case "IFC2X3":
                    converter = new Ifc2X3Converter(model, mExcludeBolts, mExcludeWelds);
                    break;
                default:
                    throw new NotSupportedException(string.Format("The IFC schema '{0}' of {1} is not supported", file.Schema, Path.GetFileName(mIfcFilePath)));
            }

            converter.ProgressEvent += (sender, e) => mBackgroundWorker.ReportProgress(e.ProgressPercentage, string.Empty);
            // What escapes the converter ends the read; the worker turns it into the result's ErrorMessage.
            int elementCount = 0;
            converter.ConvertIfcList(file.ReadEntities(), ref elementCount);
            if (converter.Messages.Count > 0)
            {
                ErrorHandler.Instance.ReportErrorMessageBoxNoLog(string.Join(Environment.NewLine, converter.Messages), null, ErrorHandler.ErrorLevel.Error);
            }
            if (string.IsNullOrEmpty(model.Identifier))
            {
                model.Identifier = Guid.NewGuid().ToString();
            }
            return model;
        }
    }
}
