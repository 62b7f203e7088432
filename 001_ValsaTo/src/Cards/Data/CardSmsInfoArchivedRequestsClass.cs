/*
 * Fetches the SMS archive for one card from the server and keeps it as an observable list of
 * request rows. Load posts the ClientCard/getSmsArchive form with the card id and passes the reply
 * to Parse. Parse rebuilds the list from the reply's "rules" array. Load records the load time
 * only when no error came back. isActual lets repeated Load calls skip the network while the list
 * is non-empty and recent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cards.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValsaTo;
using Xamarin.Forms;

namespace Cards.Data
{
	/// <summary>
	/// Single request item (option "info") for /card/card/info/
	///	received from /ClientCard/getSmsArchive
	/// </summary>
	/// 
	public class CardSmsInfoRequestInfoClass
	{
		/// <summary>
		/// Zero-based position of the row in the server's array, set by Parse from the loop index.
		/// </summary>
		public int _currnum { get; set; } = -1;

		public string opdate { get; set; }
		public string optime { get; set; }
		public string rulename { get; set; }
		public string phonedest { get; set; }
		public string statcode { get; set; }
		public string stattext { get; set; }

		public string opdatetime_formattedstr
		{
			get { return string.Format(LocalesClass.GetMessage("RequestAt"), opdate + " " + StrUtilsClass.Substr(optime, 0, 5)); }
		}

		public string rulename_formattedstr
		{
			// Concatenating a null part gives an empty string and Trim drops the lone space, so
			// null and "123" yields "123".
			get { return (rulename + " " + phonedest).Trim(); }
		}
	}

	///////////////////////////////////////////////
	public class CardSmsInfoArchivedRequestsClass : ObservableCollection<CardSmsInfoRequestInfoClass>, INotifyPropertyChanged
	{
		public string errorText { get; set; } = "";

		/// <summary>
		/// Freshness window in seconds. ageLoadedSeconds truncates, so a list loaded 15.9 s ago
		/// counts as actual (15 is not &gt; 15) and one loaded 16 s ago is stale.
		/// </summary>
		private int _ageActualSeconds = 15;
		private DateTime _lastLoaded = DateTime.MinValue;
		private string _cardId = "";
		private long ageLoadedSeconds
		{
			get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalSeconds; }
		}

		public bool isActual
		{
			// An empty list is never actual, so an error reply or an empty archive is fetched
			// again on the next Load.
			get { return Count > 0 && !(ageLoadedSeconds > _ageActualSeconds); }
		}

		public void Parse(string jsonstr)
		{
			// Clearing comes first, so an error reply or a missing "rules" array leaves the list
			// empty.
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
				// A missing key gives null and makes Count throw, and a non-array value fails the
				// cast; both reach the catch and count as zero rows.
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
				Add(new CardSmsInfoRequestInfoClass
				{
					opdate = (string)ss["opdate"],
					optime = (string)ss["optime"],
					rulename = (string)ss["rulename"],
					phonedest = (string)ss["phonedest"],
					statcode = (string)ss["statcode"],
					stattext = (string)ss["stattext"],
					_currnum = (int)i
				}
				);
			}
		}

		public void Load(bool reload = false, string cardId = "-1")
		{
			// Switching cards forces a reload because the cached rows belong to the previous card;
			// the initial empty _cardId makes the first call always load.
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
				new KeyValuePair<string, string>("appdata[method]", "getSmsArchive"),
				new KeyValuePair<string, string>("id", _cardId)
			});

			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", c);
			c = null; // free memory
			Parse(sout);
			// The timestamp moves only on success, so after an error isActual stays false through
			// the empty list.
			if (errorText == "")
				_lastLoaded = DateTime.Now;
		}
	}
}
