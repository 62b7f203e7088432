/*
 * Manages the SMS-notification rules of a card: reading the current rules, asking to add or remove
 * one, and confirming such a request with one-time codes. CardSmsInfoSettingsClass.Load posts
 * ClientCard/getSmsCard, and Parse turns the "rules" array into CardSmsInfoSettingClass items,
 * each stamped with the card id that Load stored. Creation and deletion both post addCardSms and
 * differ in the smsinfo code and the source of the card id. Both return the server's operation id
 * and notsms value through out parameters, and that id is what ApproveRequest sends as opid. Each
 * server error is shown through App.RootPg.SetWaitPageError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using Cards.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValsaTo;
using Xamarin.Forms;

namespace Cards.Data
{
	/// <summary>
	/// Single rule item (option "info") for /card/card/info/
	///	received from /ClientCard/getSmsCard
	/// </summary>
	/// 
	public class CardSmsInfoSettingClass
	{
		public int _currnum { get; set; } = -1;

		/// <summary> Unmark rule </summary>
		public void Unmark()
		{
			_ismarked = false;
		}

		/// <summary> Mark rule </summary>
		public void Mark()
		{
			_ismarked = true;
		}

		/// <summary>
		/// Selection flag set through Mark and Unmark or the collection's SetMarked and
		/// ResetAllMarked; none of the requests here read it.
		/// </summary>
		public bool _ismarked { get; set; }

		public string id { get; set; }
		public string name { get; set; }
		public string datefirst { get; set; }
		public string datelast { get; set; }
		public string cardid { get; set; }

		public string id_formattedstr
		{
			get { return string.Format(LocalesClass.GetMessage("RuleNum"), id); }
		}

		public string name_formattedstr
		{
			// Fills the localized SmsInfoOnAt format with name, datefirst and datelast as
			// arguments 0, 1 and 2.
			get { return string.Format(LocalesClass.GetMessage("SmsInfoOnAt"), name, datefirst, datelast); }
		}

		/// <summary>
		/// Asks the server to remove this rule with smsinfo "8", sending the rule's own cardid and
		/// its name as phonedest. The outs start as "" and "0" and keep those values when the
		/// server reports an error, so an empty vId means no request was created.
		/// </summary>
		public void RequestDeletion(out string vId, out string vNotSms)
		{
			vId = "";
			vNotSms = "0";
			var c = new System.Net.Http.FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
				new KeyValuePair<string, string>("appdata[method]", "addCardSms"),
				new KeyValuePair<string, string>("smsinfo", "8"),
				new KeyValuePair<string, string>("id", cardid),
				new KeyValuePair<string, string>("phonedest", name),
				new KeyValuePair<string, string>("versionsms", "1")
			});

			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", c);
			c = null; // free memory
			var cs = JObject.Parse(sout);
			string errtext = ReceiverResponse.ErrorMessage(cs);
			if (errtext != "")
			{
				ValsaTo.App.RootPg.SetWaitPageError(errtext);
				return;
			}
			// On success vId holds the server's opid, which is later passed to ApproveRequest as
			// requestId.
			vId = (string)cs["opid"];
			vNotSms = (string)cs["notsms"];
		}
	}

	/// <summary>
	/// Collection of rule items (option "info") for /card/card/info/
	///	received from /ClientCard/getSmsCard
	/// </summary>
	/// 
	public class CardSmsInfoSettingsClass : ObservableCollection<CardSmsInfoSettingClass>, INotifyPropertyChanged
	{
		public string errorText { get; set; } = "";

		/// <summary>
		/// Freshness window in minutes. The cast truncates, so a list stays actual until two full
		/// minutes have passed: 1 min 59 s gives 1, which is not &gt; 1, while 2 min gives 2.
		/// </summary>
		private int _ageActualMinutes = 1;
		private DateTime _lastLoaded = DateTime.MinValue;
		private string _cardId = "";
		private long ageLoadedMinutes
		{
			get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes; }
		}

		public bool isActual
		{
			get { return Count > 0 && !(ageLoadedMinutes > _ageActualMinutes); }
		}

		public void Parse(string jsonstr)
		{
			// Clearing comes first, so an error reply or a missing "rules" array leaves no rules
			// and isActual false.
			Clear();
			JObject cs;
			JArray s;
			int sc;

			cs = JObject.Parse(jsonstr);
			errorText = ReceiverResponse.ErrorMessage(cs);
			if (errorText != "")
			{
				ValsaTo.App.RootPg.SetWaitPageError(errorText);
				return;
			}

			try
			{
				s = (JArray)cs["rules"];
				sc = s.Count;
			}
			catch (Exception)
			{
				s = null;
				sc = 0;
			}
			if (sc == 0)
				return;
			int i = -1;
			for (i = 0; i < sc; i++)
			{
				JToken ss = s[i];
				// Each rule takes the card id stored by Load. Parse therefore has to follow Load,
				// and a direct Parse call stamps rules with the last loaded card.
				Add(new CardSmsInfoSettingClass
				{
					id = (string)ss["id"],
					name = (string)ss["name"],
					datefirst = (string)ss["datefirst"],
					datelast = (string)ss["datelast"],
					cardid = _cardId,
					_currnum = (int)i
				}
				);
			}
		}

		public void Load(bool reload = false, string cardId = "-1")
		{
			// A different card forces a reload; the initial empty _cardId guarantees the first
			// call loads.
			if (_cardId != cardId)
			{
				reload = true;
				_cardId = cardId;
			}

			if (!reload && isActual)
				return;

			var c = new System.Net.Http.FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
				new KeyValuePair<string, string>("appdata[method]", "getSmsCard"),
				new KeyValuePair<string, string>("id", _cardId)
			});

			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", c);
			c = null; // free memory
			Parse(sout);
			// The timestamp moves only on success, so an error is retried on the next Load.
			if (errorText == "")
				_lastLoaded = DateTime.Now;
		}

		public void ResetAllMarked()
		{
			foreach (var rule in this)
				rule.Unmark();
		}

		public void SetMarked(int index, bool marked)
		{
			// Out-of-range indexes are ignored instead of throwing.
			if (index < 0 || index >= Count)
				return;
			if (marked)
				((CardSmsInfoSettingClass)this[index]).Mark();
			else
				((CardSmsInfoSettingClass)this[index]).Unmark();
		}

		/// <summary>
		/// Returns true only when the reply carries no error message. An empty approveOtpDest is
		/// replaced by approveOtp, so a single code is sent in both fields.
		/// </summary>
		public bool ApproveRequest(string requestId, string approveOtp, string approveOtpDest)
		{
			if (approveOtpDest == "")
				approveOtpDest = approveOtp;

			var c = new System.Net.Http.FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
				new KeyValuePair<string, string>("appdata[method]", "approveCardSms"),
				new KeyValuePair<string, string>("opid", requestId),
				new KeyValuePair<string, string>("otp", approveOtp),
				new KeyValuePair<string, string>("otpdest", approveOtpDest)
			});

			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", c);
			c = null; // free memory
			var cs = JObject.Parse(sout);
			string errtext = ReceiverResponse.ErrorMessage(cs);
			if (errtext != "")
			{
				ValsaTo.App.RootPg.SetWaitPageError(errtext);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sends the same request as RequestDeletion, but with smsinfo "7", the collection's
		/// _cardId and the caller's number, so Load must have set _cardId first. The outs keep ""
		/// and "0" on error, and the list itself is not changed; the new rule shows only after a
		/// reloading Load.
		/// </summary>
		public void RequestCreation(string newPhoneNumber, out string vId, out string vNotSms)
		{
			vId = "";
			vNotSms = "0";
			var c = new System.Net.Http.FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
				new KeyValuePair<string, string>("appdata[method]", "addCardSms"),
				new KeyValuePair<string, string>("smsinfo", "7"),
				new KeyValuePair<string, string>("id", _cardId),
				new KeyValuePair<string, string>("phonedest", newPhoneNumber),
				new KeyValuePair<string, string>("versionsms", "1")
			});

			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", c);
			c = null; // free memory
			JObject cs = JObject.Parse(sout);
			string errtext = ReceiverResponse.ErrorMessage(cs);
			if (errtext != "")
			{
				ValsaTo.App.RootPg.SetWaitPageError(errtext);
				return;
			}
			vId = (string)cs["opid"];
			vNotSms = (string)cs["notsms"];
		}
	}
}
