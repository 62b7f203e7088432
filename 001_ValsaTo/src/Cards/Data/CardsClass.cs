/*
 * Holds the client's open or closed cards as an observable list and lets the user reorder the open
 * cards and send the new order to the server. Load picks the getClientDataCard or
 * getClientDataCardClosed request from the closed flag. Parse rebuilds every CardItemClass from
 * the "cards" array, with defaults for missing fields and links to neighbouring cards. The load
 * time is recorded only on success. Reordering is a mode: OpenCardsPlan turns it on,
 * ChangeCardsPlan moves cards while it is on, and SaveCardsPlan posts the order and reloads. Any
 * Load in between ends the mode and refetches, dropping unsaved moves.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using Cards.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValsaTo;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace Cards.Data
{
	/// <summary>
	/// Class handles OBSERVABLE collection of Card-objects
	/// </summary>
	///
	public class CardsClass : ObservableCollection<CardItemClass>, INotifyPropertyChanged
	{
		public string errorText { get; set; } = "";

		/// <summary>
		/// Freshness window in minutes. With the truncating cast a list stays actual for just under
		/// two minutes after a successful load, and an empty list is never actual.
		/// </summary>
		private int _ageActualMinutes = 1;
		private DateTime _lastLoaded = DateTime.MinValue;
		private long ageLoadedMinutes
		{
			get { return (long)DateTime.Now.Subtract(_lastLoaded).TotalMinutes; }
		}

		public bool isActual
		{
			get { return Count > 0 && !(ageLoadedMinutes > _ageActualMinutes); }
		}

		/////// planning cards
		private bool _closedCards = false;
		/// <summary>
		/// True while cards are being rearranged. Load clears it and always reloads when it is set.
		/// </summary>
		private bool _planningCards = false;

		public bool _planning
		{
			get { return (_planningCards); }
		}

		private CardItemClass GetCard(int cardIndex)
		{
			// Returns null for an out-of-range index instead of throwing.
			if (cardIndex < 0 || cardIndex >= Count)
				return null;
			return this[cardIndex];
		}

		/// <summary>
		/// Calls Load with its defaults, which selects the open-card list. If closed cards were
		/// shown, they are replaced by a fresh open list; otherwise cached cards are reused while
		/// actual, and a Load in planning mode discards the unsaved order. Returns the first card
		/// whose number matches exactly, or null for a null or empty number or no match.
		/// </summary>
		public CardItemClass GetCardByNumber(string cardNumber)
		{
			if (cardNumber == null || cardNumber == "")
				return null;
			Load();
			foreach (CardItemClass card in this)
				if (card.number == cardNumber)
					return card;
			return null;
		}

		public void Parse(string jsonstr)
		{
			// Clearing comes first, so an error reply or a missing "cards" array leaves the list
			// empty.
			Clear();
			JObject cs;
			JArray s;
			int sc;

			cs = JObject.Parse(jsonstr);
			errorText = ReceiverResponse.ErrorMessage(cs);
			if (errorText != "")
			{
				App.RootPg.SetWaitPageError(errorText);
				return;
			}

			try
			{
				s = (JArray)cs["cards"];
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
				// At the ends the neighbour token falls back to the card itself. With three cards,
				// card 0 gets numbefore -1, numafter 1 and its own fullnumber as fullnumberprev;
				// card 2 gets numafter -1 and its own fullnumber as fullnumbernext.
				JToken ssBefore = s[i];
				JToken ssAfter = s[i];
				if (i > 0)
					ssBefore = s[i - 1];
				if (i < sc - 1)
					ssAfter = s[i + 1];
				// Amount fields are read with the default "0", dates with "01.01.1900" and times
				// with "00:00:00". isclosed comes from the requested list, not from the reply.
				// oinrb24, clinrb24 and overexists read the keys openrb24, closerb24 and hasover.
				Add(new CardItemClass
				{
					CardsCollection = this,
					// def visibility - close
					id = StrUtilsClass.JsonNvlStr(ss, "id", ""),
					number = StrUtilsClass.JsonNvlStr(ss, "number", ""),
					fullnumber = StrUtilsClass.JsonNvlStr(ss, "fullnumber", ""),
					accountid = StrUtilsClass.JsonNvlStr(ss, "accountid", ""),
					accountnum = StrUtilsClass.JsonNvlStr(ss, "accountnum", ""),
					curriso = StrUtilsClass.JsonNvlStr(ss, "curriso", ""),
					currnbu = StrUtilsClass.JsonNvlStr(ss, "currnbu", ""),
					expdate = StrUtilsClass.JsonNvlStr(ss, "expdate", ""),
					name = StrUtilsClass.JsonNvlStr(ss, "name", ""),
					docnum = StrUtilsClass.JsonNvlStr(ss, "docnum", ""),
					docdate = StrUtilsClass.JsonNvlStr(ss, "docdate", ""),
					additional = StrUtilsClass.JsonNvlStr(ss, "additional", ""),
					chargeable = StrUtilsClass.JsonNvlStr(ss, "chargeable", ""),
					statcode = StrUtilsClass.JsonNvlStr(ss, "statcode", ""),
					stattext = StrUtilsClass.JsonNvlStr(ss, "stattext", ""),
					debt = StrUtilsClass.JsonNvlStr(ss, "debt", ""),
					isvirtual = StrUtilsClass.JsonNvlStr(ss, "isvirtual", ""),
					ishavecvv = StrUtilsClass.JsonNvlStr(ss, "ishavecvv", ""),

					pcdate = StrUtilsClass.JsonNvlStr(ss, "pcdate", "01.01.1900"),
					pctime = StrUtilsClass.JsonNvlStr(ss, "pctime", "00:00:00"),
					pcrest = StrUtilsClass.JsonNvlStr(ss, "pcrest", "0"),
					date = StrUtilsClass.JsonNvlStr(ss, "date", "01.01.1900"),
					time = StrUtilsClass.JsonNvlStr(ss, "time", "00:00:00"),
					rest = StrUtilsClass.JsonNvlStr(ss, "rest", "0"),
					availamount = StrUtilsClass.JsonNvlStr(ss, "availamount", "0"),
					availonline = StrUtilsClass.JsonNvlStr(ss, "availonline", "0"),
					availdate = StrUtilsClass.JsonNvlStr(ss, "availdate", "01.01.1900"),
					availtime = StrUtilsClass.JsonNvlStr(ss, "availtime", "00:00:00"),
					amountmin = StrUtilsClass.JsonNvlStr(ss, "amountmin", "0"),
					amounthold = StrUtilsClass.JsonNvlStr(ss, "amounthold", "0"),
					amountother = StrUtilsClass.JsonNvlStr(ss, "amountother", "0"),
					productid = StrUtilsClass.JsonNvlStr(ss, "productid", ""),
					productname = StrUtilsClass.JsonNvlStr(ss, "productname", ""),
					deviceid = StrUtilsClass.JsonNvlStr(ss, "deviceid", ""),

					overdraft = StrUtilsClass.JsonNvlStr(ss, "overdraft", ""),
					debetable = StrUtilsClass.JsonNvlStr(ss, "debetable", ""),
					creditable = StrUtilsClass.JsonNvlStr(ss, "creditable", ""),
					debsource = GetDebSource("card", StrUtilsClass.JsonNvlStr(ss, "id", ""), StrUtilsClass.JsonNvlStr(ss, "number", "")),
					isclosed = _closedCards ? "1" : "0",
					iban = StrUtilsClass.JsonNvlStr(ss, "iban", ""),
					limitexists = StrUtilsClass.JsonNvlStr(ss, "limitexists", "0"),
					limitcashamount = StrUtilsClass.JsonNvlStr(ss, "limitcashamount", "0"),
					limitcashcount = StrUtilsClass.JsonNvlStr(ss, "limitcashcount", "0"),
					limitposamount = StrUtilsClass.JsonNvlStr(ss, "limitposamount", "0"),
					limitposcount = StrUtilsClass.JsonNvlStr(ss, "limitposcount", "0"),
					limitperiod = StrUtilsClass.JsonNvlStr(ss, "limitperiod", "0"),
					limitfinish = StrUtilsClass.JsonNvlStr(ss, "limitfinish", ""),
					iszp = StrUtilsClass.JsonNvlStr(ss, "iszp", "0"),
					mbwork = StrUtilsClass.JsonNvlStr(ss, "mbwork", "0"),
					overamount = StrUtilsClass.JsonNvlStr(ss, "overamount", "0"),
					overdate = StrUtilsClass.JsonNvlStr(ss, "overdate", ""),
					overfindate = StrUtilsClass.JsonNvlStr(ss, "overfindate", ""),

					cardnum_isvisible = false,
					_currnum = (int)i,
					_count = (int)sc,
					numbefore = (int)(i > 0 ? i - 1 : -1),
					numafter = (int)(i < sc - 1 ? i + 1 : -1),
					fullnumberprev = StrUtilsClass.JsonNvlStr(ssBefore, "fullnumber", ""),
					fullnumbernext = StrUtilsClass.JsonNvlStr(ssAfter, "fullnumber", ""),
					oinrb24 = StrUtilsClass.JsonNvlStr(ss, "openrb24", ""),
					clinrb24 = StrUtilsClass.JsonNvlStr(ss, "closerb24", ""),
					overexists = StrUtilsClass.JsonNvlStr(ss, "hasover", ""),
					overrb24 = StrUtilsClass.JsonNvlStr(ss, "overrb24", ""),
					procrest = StrUtilsClass.JsonNvlStr(ss, "procrest", ""),
					mustproc = StrUtilsClass.JsonNvlStr(ss, "mustproc", "")
				}
				);
			}
		}

		/// <summary>
		/// Returns "1" when App.StartPg.inputSourceItemCollection holds an item with the same type,
		/// id and number, otherwise "0". Parse calls it once per card, so each card costs one scan
		/// of that collection.
		/// </summary>
		public string GetDebSource(string sourceType, string sourceId, string sourceNumber)
		{
			string res = "0";
			for (int i = 0; i < App.StartPg.inputSourceItemCollection.Count; i++)
			{
				if (App.StartPg.inputSourceItemCollection[i].typesource == sourceType &&
					App.StartPg.inputSourceItemCollection[i].idsource == sourceId &&
					App.StartPg.inputSourceItemCollection[i].numbersource == sourceNumber)
				{
					res = "1";
					break;
				}
			}
			return res;
		}

		public void Load(bool reload = false, bool closed = false)
		{
			// Switching between open and closed lists forces a reload, because the cached cards
			// belong to the other list.
			if (_closedCards != closed)
			{
				reload = true;
				_closedCards = closed;
			}
			// if call plan cards
			if (_planningCards)
			{
				reload = true;
				_planningCards = false;
			}

			if (!reload && isActual)
				return;

			var c = new FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("command", "cards"),
				new KeyValuePair<string, string>("reload", "1"),
				new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
				new KeyValuePair<string, string>("appdata[method]", "getClientDataCard")
				/* no PARAMS*/
			});
			// For closed cards the open-card form is replaced entirely by the cardsclosed request.
			if (_closedCards)
			{
				c = new FormUrlEncodedContent(new[]
				{
				new KeyValuePair<string, string>("command", "cardsclosed"),
				new KeyValuePair<string, string>("reload", "1"),
				new KeyValuePair<string, string>("appdata[controller]", "ClientCard"),
				new KeyValuePair<string, string>("appdata[method]", "getClientDataCardClosed")
				/* no PARAMS*/
			});
			}

			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", c);
			c = null; // free memory
			Parse(sout);
			// The timestamp moves only on success; an error leaves the list empty and not actual.
			if (errorText == "")
				_lastLoaded = DateTime.Now;
		}

		//// planning cards

		public void OpenCardsPlan()
		{
			// Reordering is offered only for open cards; the call does nothing while closed cards
			// are shown.
			if (_closedCards)
				return;
			_planningCards = true;
		}

		public void CancelCardsPlan()
		{
			_planningCards = false;
		}

		// change card's place from idxCurrent to any others according to indent
		public bool ChangeCardsPlan(int idxCurrent, int shift)
		{
			if (!_planningCards)
				return false;
			// The target index is shift positions from the current one, e.g. 2 with shift -1 moves
			// the card to 1. The bounds come from All.CardsLst's count while Move acts on this
			// collection, and the method returns false outside planning mode or out of range.
			int idxNew = idxCurrent + shift;
			if (idxNew < 0 || idxNew >= All.CardsLst.Count)
				return false;
			Move(idxCurrent, idxNew);
			return true;
		}

		// change card's place from idxCurrent to any others according to indent
		public bool ChangeCardsPlan(CardItemClass cardToArrange, int shift)
		{
			// Finds the card's index in All.CardsLst; a card not found there returns false without
			// moving anything.
			int idxCurrent = All.CardsLst.IndexOf(cardToArrange);
			if (idxCurrent < 0)
				return false;
			return ChangeCardsPlan(idxCurrent, shift);
		}

		public void SaveCardsPlan()
		{
			// Without planning mode there is no new order to send.
			if (!_planningCards)
				return;

			var dict = new System.Collections.Generic.Dictionary<string, string>{
				{ "command", "cardplan" },
				{ "appdata[controller]", "ClientCard" },
				{ "appdata[method]", "setCardPlan" },
				/* no params*/
				};

			// Keys are numbered from 1 in the current order, so three cards give id[1], id[2] and
			// id[3].
			var idx = 0;
			foreach (var obj in All.CardsLst)
			{
				idx++;
				dict.Add("id[" + idx.ToString() + "]", ((CardItemClass)obj).id);
			}
			var formContent = new System.Net.Http.FormUrlEncodedContent(dict);
			DalroNo.Receiver rec = new DalroNo.Receiver();
			String sout = rec.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", formContent);
			formContent = null; // free memory
			dict = null;
			var cs = JObject.Parse(sout);
			errorText = ReceiverResponse.ErrorMessage(cs);
			if (errorText != "")
			{
				// On error the method returns before reloading, so planning mode stays on and the
				// local order is kept.
				App.RootPg.SetWaitPageError(errorText);
				return;
			}

			// _planningCards is still true here, so this Load also ends planning mode and fetches
			// the saved order from the server.
			Load(true, _closedCards);
		}
	}
}
