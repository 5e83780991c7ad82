// Stand-in for the maker's Raptor e-mail utilities (Raptor.Utilities.Email), as EFTCreator.SendEmail
// calls them: EmailUtils fills an Emailer with the program's mail settings (the config file's
// system.net/mailSettings/smtp), and Emailer sends through System.Net.Mail.
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace Raptor.Utilities.Email
{
	public class Emailer
	{
		internal string FromAddress;
		internal string Host;
		internal int Port = 25;

		public string Body { get; set; }
		public string Subject { get; set; }
		public string ToAddress { get; set; }
		public string BCCAddress { get; set; }
		public bool IsHTML { get; set; }

		/// <summary>
		/// Sends the message; a failure is thrown to the caller.
		/// </summary>
		public bool SendEmail()
		{
			using (var message = new MailMessage(FromAddress, ToAddress, Subject, Body))
			using (var client = new SmtpClient(Host, Port))
			{
				message.IsBodyHtml = IsHTML;
				if (!string.IsNullOrEmpty(BCCAddress))
				{
					message.Bcc.Add(BCCAddress);
				}
				client.Send(message);
			}
			return true;
		}
	}

	public static class EmailUtils
	{
		public static void SetEmailerSettingsForEAuto(ref Emailer e)
		{
			var smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
			e.FromAddress = smtp.From;
			e.Host = smtp.Network.Host;
			e.Port = smtp.Network.Port;
		}
	}
}
