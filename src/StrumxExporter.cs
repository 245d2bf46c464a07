using TALLENEX.Shared.Graphics3D;
using StrumxCommon.Events.Interfaces;
using StrumxDocument.Interfaces;
using StrumxSerialization.Factories;
using StrumxSerialization.IO.Interfaces;
using System;
using System.IO;
using System.Windows.Forms;

namespace TALLENEX.Applications.StruWalker.Controls
{
	/// <summary>
	/// Responsible for writing/serializing a StruWalkerDocument into a ".strumx" document,
	/// typically this is done by exporting.
	/// </summary>
	/// <seealso cref="TALLENEX.Applications.StruWalker.Controls.BaseExport" />
	internal sealed class StrumxExporter : BaseExport
	{
		#region Private Members, Fields, Properties, Constructors & Destructors

		private readonly StruWalkerDocument mStruWalkerDocument;
		private readonly IStreamWriter<IDocument, FileStream> mStrumxWriter;

		/// <summary>
		/// Initializes a new instance of the <see cref="StrumxExporter"/> class.
		/// Note: Should not create any StruWalker specific exporter/writer implementation here or in a child class,
		/// StruWalkerDocument has been preconfigured to implement all interfaces in the Strumx model, so just
		/// use StruWalkerDocument as a parameter for the constructor and the init this master method with it 
		/// </summary>
		/// <param name="StruWalkerDocument">The struwalker document.</param>
		public StrumxExporter(StruWalkerDocument StruWalkerDocument)
		{
			mStruWalkerDocument = StruWalkerDocument;

			mStrumxWriter = Writer.GetStrumxWriter<FileStream>();
			mStrumxWriter.OnProgressComplete += StrumxWriter_OnProgressComplete;
		}

		private void StrumxWriter_OnProgressComplete(object sender, IProgressCompletedEventArgs<FileStream, IOException> e)
		{
			// The writer reports completion with the stream as payload, and closing it here
			// releases the file even when the writer finished with an IOException.
			e.Payload?.Close();
		}

		#endregion Private Members, Fields, Properties, Constructors & Destructors

		#region Public Methods

		/// <summary>
		/// Exports the StruWalkerDocument.
		/// </summary>
		/// <returns>Always <c>false</c>.</returns>
		public override bool ExportDocument()
		{
			if (mStruWalkerDocument != null)
			{
				using (SaveFileDialog saveFileDialog = new SaveFileDialog())
				{
					// Only the bare name is suggested, so the dialog applies the .strumx extension
					// from the filter.
					saveFileDialog.FileName = Path.GetFileNameWithoutExtension(mStruWalkerDocument.DocumentPath);
					saveFileDialog.OverwritePrompt = true;
					saveFileDialog.Filter = "(*.strumx)|*.strumx";

					if (saveFileDialog.ShowDialog() == DialogResult.OK)
						ExportDocument(saveFileDialog.FileName);
				}
			}

			// The result is always false, whether the user saved, cancelled or there was no
			// document.
			return false;
		}

		/// <summary>
		/// An option to write out a StruWalkerDocument to a stream without a user
		/// interface. Exporting in this method requires that the renderers have
		/// already been initialised.
		/// </summary>
		/// <param name="StruWalkerDocument">The struwalker document.</param>
		/// <param name="FileStream">The stream to be written out.</param>
		internal static void WriteTo(StruWalkerDocument StruWalkerDocument, FileStream FileStream)
		{
			// A fresh writer is used here because this static path has no exporter instance, and
			// it has no completion handler to close the stream, so the caller keeps ownership of
			// it.
			IWriter<IDocument, FileStream> Writer = StrumxSerialization.Factories.Writer.GetStrumxWriter<FileStream>();
			Writer.Write(StruWalkerDocument, FileStream);
		}

		/// <summary>
		/// Exports the document.
		/// </summary>
		/// <param name="FilePath">The file path.</param>
		/// <param name="OverrideExisting">if set to <c>true</c> override file if one already exists at the specified path.</param>
		/// <remarks>Must have been created or supplied at first to the constructor</remarks>
		/// <returns>Always <c>false</c>.</returns>
		public bool ExportDocument(string FilePath, bool OverrideExisting = true)
		{
			if (mStruWalkerDocument != null)
			{
				// The writer relies on a renderer implementation, so one is created on demand when
				// this is called without the user interface having set it up first.
				if (!Render.HasImpl())
				{
					Type rendererType = typeof(GLRender);

					// The instance is not kept; creating it is expected to register itself with
					// Render, which the second HasImpl check confirms.
					Activator.CreateInstance(rendererType);

					if (!Render.HasImpl())
						throw new Exception("Failed to create renderer of type: " + rendererType);
				}

				// File.OpenWrite does not truncate, so an existing longer file would keep trailing
				// bytes; deleting it first keeps the output exact.
				if (File.Exists(FilePath))
				{
					if (OverrideExisting)
						File.Delete(FilePath);

					else
						return false;
				}

				// The stream is disposed after Write returns, and closing it twice through the
				// completion handler is harmless.
				using (FileStream fileStream = File.OpenWrite(FilePath))
					mStrumxWriter.Write(mStruWalkerDocument, fileStream);
			}

			return false;
		}

		#endregion Public Methods
	}
}
