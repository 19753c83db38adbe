// Stand-in for the product's log tag: the text that marks what a tool logs.
namespace EnterpriseDT.Net.FtpServer.Common
{
	public interface ILogTag
	{
		string Tag { get; }
	}

	public class LogTag : ILogTag
	{
		private string tag;

		public LogTag(string tag)
		{
			this.tag = tag;
		}

		public string Tag
		{
			get
			{
				return tag;
			}
		}
	}
}
