namespace TelmeLin.FreshDeskReporting
{
	/// <summary>
	/// A file sent with a support ticket: its name, MIME type and content.
	/// </summary>
	public class FreshdeskAttachment
	{
		public FreshdeskAttachment (string fileName, string contentType, byte[] content)
		{
			FileName = fileName;
			ContentType = contentType;
			Content = content;
		}

		public string FileName { get; }
		public string ContentType { get; }
		public byte[] Content { get; }
	}
}
