/*
 * Answers a design file request with the file name and a result code, both written as XML
 * attributes.
 */
using System.Xml.Serialization;
using Cyvavex.CAS.Common.Messages.Common;
using Baseclass = Cyvavex.Common.Messages;

namespace Cyvavex.CAS.Common.Messages.Client
{
	public class DesignResponse : MessageBase
	{
		public enum DesignResult
		{
			Success,
			LicenseClientCountExceeded,
			FileDoesNotExist,
			NoActiveLogin,
			LoginFailure,
			UserDoesNotHavePermission,
            LocalFileDoesNotExist,
		    Unspecified,
		    ErrorAccessFile
		}

	    [XmlAttribute(AttributeName = "FileName")]
	    public string FileName { get; set; }

	    /// <summary>
	    /// Set to Unspecified because the enum's zero value is Success, so an unfilled response
	    /// would otherwise read as Success.
	    /// </summary>
	    [XmlAttribute(AttributeName = "Result")]
	    public DesignResult Result { get; set; } = DesignResult.Unspecified;

		public override string ToString()
		{
			return "DesignResponse { FileName=" + FileName + ", Result=" + Result.ToString() + "}";		
		}
	}
}
