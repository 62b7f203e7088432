/*
 * Drives one payment through a server-side dialog: it picks a funding source, walks the input,
 * verify, fee and register steps, and can then either approve the payment from the basket with a
 * one-time code or turn it into a schedule template and approve that. Each Request method posts
 * form fields to ReceiverResponse.serverUrl and parses the JSON reply. On an error reply it stores
 * the message in _internalLastError and shows it on the wait page. The public methods clear that
 * message first and report success only if it is still empty afterwards. The fields _command,
 * _session, _step, _payid, _templateid and _otp are shared across all steps; they choose the next
 * request and the header, status and icon texts the UI reads. ValidateNewValue checks user input
 * against each field's style parameters before the values are sent on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using DalroNo;
using ValsaTo;
using Cards.Utils;

namespace Cards.Payments
{
  class PaymentClass
  {
    // LIMITS:
    const int c_NUMBER_MAXDIGITS = 38;
    const int c_COUNTER_MAXDIGITS = 12;
    const int c_CARD_MAXDIGITS = 16;
    const int c_ACCOUNT_MINDIGITS = 8;
    const int c_ACCOUNT_MAXDIGITS = 14;
    const int c_TAXFIRM_MAXDIGITS = 8;
    const int c_TAXPERS_MAXDIGITS = 10;
    const int c_UAPHONE_MAXDIGITS = 12;

    // Internal members of the payment object:
    private string[] tagsPreloaded = null;
    /// <summary>
    /// Source the payment is charged from. SubmitCurrentStep and SubmitSchedule refuse to run
    /// without it, and RequestInput sends its deviceid, typesource and idsource.
    /// </summary>
    private InputSourceItemClass _itemPaySource = null;
    /// <summary>
    /// Alternative source, set only by SubmitSchedule. It is posted as the alt[...] fields of the
    /// schedule request, and as empty strings when it is null.
    /// </summary>
    private InputSourceItemClass _itemAltSource = null;
    /// <summary>
    /// Built only by RequestPreloadSchedule from the old template's data. It is set back to null if
    /// reading any of its keys throws.
    /// </summary>
    private PaymentScheduleInfoClass _schedule_info = null;

    private bool _isloaded = false;     // Determines whether a payment instance is preloaded or not.

    /// <summary>
    /// Fields of the current server step. ParseFields replaces the whole collection after the input
    /// and verify replies, and the fee, register and schedule replies empty it. The verify and fee
    /// requests send the values of its istransact entries.
    /// </summary>
    public ObservableCollection<PaymentFieldClass> fieldsCollection = new ObservableCollection<PaymentFieldClass>();

    public PaymentScheduleInfoClass schedule_info { get { return _schedule_info; } }

    // Registration payment data properties:
    private string _sid = "";
    public string sid { get { return _sid; } }
    private string _eid = "";
    public string eid { get { return _eid; } }
    private string _vid = "";
    public string vid { get { return _vid; } }
    private string _name = "";
    public string name { get { return _name; } }
    private string _addressid = "";
    /// <summary>
    /// Set only through SetAddressId and sent only with the input request. Clear does not reset it,
    /// so a value set earlier carries over to the next payment.
    /// </summary>
    private string _extparamname = "";
    public string extparamname { get { return _extparamname; } }
    private string _extparamvalue = "";
    public string extparamvalue { get { return _extparamvalue; } }

    // Registration payment state:
    private string _session = "";
    /// <summary>
    /// Server hint for the current step. stepheader_formattedstr returns it when no other state
    /// matches and _step is not empty.
    /// </summary>
    private string _hint = "";
    /// <summary>
    /// Step label from the server. The value "0" makes SubmitCurrentStep restart with the input
    /// command, whatever _command holds.
    /// </summary>
    private string _step = "";
    /// <summary>
    /// Next command as reported by the server in "next". SubmitCurrentStep dispatches on it,
    /// SubmitSchedule requires it to be "register", and it is emptied once a schedule is created.
    /// </summary>
    private string _command = "";
    public string command { get { return _command; } }
    /// <summary>
    /// Overwritten with the "notsms" value of a successful schedule reply. Clear does not reset it.
    /// </summary>
    private string vNotSms = "0";

    // Registration payment data:
    private string _currency = "980";
    /// <summary>
    /// Id of the registered payment. ApprovePrepare and ApproveExecute refuse to run while it is
    /// empty, and a successful schedule reply empties it again.
    /// </summary>
    private string _payid = "";
    public string payid { get { return _payid; } }
    /// <summary>
    /// Id of the schedule template returned by RequestSchedule. ApproveSchedule needs it.
    /// </summary>
    private string _templateid = "";
    public string templateid { get { return _templateid; } }
    /// <summary>
    /// Stays empty until an approve request succeeds, and is then set to the code that was sent.
    /// The header and status properties treat a non-empty value as approved.
    /// </summary>
    private string _otp = "";

    // UI derivatives:
    public string pageheader_formattedstr
    {
      // The checks run in order and the first match wins. For example, after registration
      // (_command "", _session set, _payid set) it shows InTheBasket. After ApprovePrepare empties
      // _session it shows Approving. After ApproveExecute sets _otp none of the _otp == "" tests
      // match, so it falls through to ThankYou.
      get
      {
        if (_session == "" && _itemPaySource == null)
          return LocalesClass.GetMessage("HdrPayment_GoAhead");
        if (_command == "input" || _command == "verify" || _command == "fee")
          return LocalesClass.GetMessage("HdrPayment_GoAhead");
        if (_command == "register")
          return LocalesClass.GetMessage("HdrPayment_Finishing");
        if (_command == "" && _session != "" && _payid != "")
          return LocalesClass.GetMessage("HdrPayment_InTheBasket");
        if (_command == "" && _session == "" && _otp == "" && _payid != "")
          return LocalesClass.GetMessage("HdrPayment_Approving");
        if (_command == "" && _session == "" && _otp == "" && _templateid != "")
          return LocalesClass.GetMessage("HdrPayment_ApprSchedule");
        if (_command == "" && _session == "" && _payid != "")
          return LocalesClass.GetMessage("ThankYou");
        if (_command == "" && _session == "" && _templateid != "")
          return LocalesClass.GetMessage("ThankYou");
        return LocalesClass.GetMessage("HdrPayment");
      }
    }
    public string stepheader_formattedstr
    {
      // Uses the same order of state tests as the page header, with separate texts for approved
      // payments and approved schedules. Outside those states it shows the server hint, or an
      // empty string when there is no current step.
      get
      {
        if (_session == "" && _itemPaySource == null)
          return LocalesClass.GetMessage("HdrPayment_SelectSource");
        if (_command == "register")
          return LocalesClass.GetMessage("HdrPayment_FeeAmount");
        if (_command == "" && _session != "" && _payid != "")
          return LocalesClass.GetMessage("PaymentAddedToBasket");
        if (_command == "" && _session == "" && _otp == "" && _payid != "")
          return LocalesClass.GetMessage("PaymentNeedApprovment");
        if (_command == "" && _session == "" && _otp == "" && _templateid != "")
          return LocalesClass.GetMessage("ScheduleNeedApprovment");
        if (_command == "" && _session == "" && _otp != "" && _payid != "")
          return LocalesClass.GetMessage("PaymentApproved");
        if (_command == "" && _session == "" && _otp != "" && _templateid != "")
          return LocalesClass.GetMessage("ScheduleApproved");
        if (_step == "")
          return "";
        return _hint;
      }
    }
    /// <summary>
    /// Both amounts are stored as whole numbers and turned into display strings by
    /// StrUtilsClass.MoneyIntStrToMoneyStr.
    /// </summary>
    public string amount_formattedstr { get { return StrUtilsClass.MoneyIntStrToMoneyStr(_amount.ToString()); } }
    public string fee_formattedstr { get { return StrUtilsClass.MoneyIntStrToMoneyStr(_fee.ToString()); } }
    public string pseudostatuscode
    {
      // Maps three states to codes: in the basket (session still set), waiting for the code
      // (session cleared, no code) and approved (code set). Any other state, including a
      // schedule-only flow without _payid, reports statusWorking.
      get
      {
        if (_command == "" && _session != "" && _payid != "")
          return "statusNew";
        if (_command == "" && _session == "" && _otp == "" && _payid != "")
          return "statusWait";
        if (_command == "" && _session == "" && _otp != "" && _payid != "")
          return "statusOk";
        return "statusWorking";
      }
    }
    public Xamarin.Forms.Color pseudostatuscolor
    {
      // Uses the same three state tests as pseudostatuscode. The colour value is looked up in
      // PrgConstants by key.
      get
      {
        if (_command == "" && _session != "" && _payid != "")
          return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusWait_Text"));
        if (_command == "" && _session == "" && _otp == "" && _payid != "")
          return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text"));
        if (_command == "" && _session == "" && _otp != "" && _payid != "")
          return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusOk_Text"));
        return Xamarin.Forms.Color.FromHex(PrgConstants.GetMessageSelect("StatusExec_Text"));
      }
    }
    public string pseudostatuscolortext
    {
      // Returns an icon-font glyph for the same three states as pseudostatuscode. The fallback
      // uses the same glyph as the waiting state.
      get
      {
        if (_command == "" && _session != "" && _payid != "")
          return "\uf055";
        if (_command == "" && _session == "" && _otp == "" && _payid != "")
          return "\uf017";
        if (_command == "" && _session == "" && _otp != "" && _payid != "")
          return "\uf058";
        return "\uf017";
      }
    }

    // Other data:
    private string _internalLastError = "";
    /// <summary>
    /// Filled from the integer strings of the fee and register replies. The register reply gives
    /// the fee under "commission".
    /// </summary>
    private long _amount = 0;
    private long _fee = 0;

    public PaymentClass()
    {
    }

    /// <summary>
    /// Resets the payment state for a new flow and empties the field collection, which notifies any
    /// bound view. _addressid, vNotSms, basket_count and basket_countapp are left unchanged.
    /// </summary>
    public void Clear()
    {
      _itemPaySource = null;
      tagsPreloaded = null;
      _sid = "";
      _eid = "";
      _vid = "";
      _name = "";
      _extparamname = "";
      _extparamvalue = "";
      _isloaded = false;
      _session = "";
      _hint = "";
      _step = "";
      _command = "";
      _currency = "980";
      _amount = 0;
      _fee = 0;
      _payid = "";
      _templateid = "";
      _otp = "";
      _schedule_info = null;
      _itemAltSource = null;
      _internalLastError = "";
      fieldsCollection.Clear();
    }

    public void SetAddressId(string addressid = "") { _addressid = addressid; }

    /// <summary>
    /// Loads service ids and saved field contents of an earlier operation without resetting
    /// anything else. tagsPreloaded is only overwritten when the reply carries content, so on its
    /// own this can keep tags from an earlier load.
    /// </summary>
    public bool PreloadOld(string idOldPay)
    {
      _internalLastError = "";
      RequestPreload(idOldPay);
      return (_internalLastError == "");
    }
    /// <summary>
    /// Order matters: Clear comes first so the preload fills fresh ids, and the source is set
    /// before SubmitCurrentStep checks it. If the preload returns no template data, no error is
    /// reported but _sid stays empty, so the submit then fails with the scenario error.
    /// </summary>
    public bool CloneOld(InputSourceItemClass itemPaySource, string idOldPay)
    {
      Clear();
      _internalLastError = "";
      _itemPaySource = itemPaySource;
      // An empty idOldPay also counts as success here, because RequestPreload returns without
      // setting an error.
      if (PreloadOld(idOldPay) == false)
        return false;
      _command = "input";
      return SubmitCurrentStep();
    }

    /// <summary>
    /// Same as PreloadOld, but it reads a schedule template and also builds schedule_info.
    /// </summary>
    public bool PreloadOldSchedule(string idOldSchedule)
    {
      _internalLastError = "";
      RequestPreloadSchedule(idOldSchedule);
      return (_internalLastError == "");
    }
    /// <summary>
    /// Same sequence as CloneOld. The preloaded tags are sent with the first input request to fill
    /// the new payment.
    /// </summary>
    public bool CloneOldSchedule(InputSourceItemClass itemPaySource, string idOldSchedule)
    {
      Clear();
      _internalLastError = "";
      _itemPaySource = itemPaySource;
      if (PreloadOldSchedule(idOldSchedule) == false)
        return false;
      _command = "input";
      return SubmitCurrentStep();
    }

    /// <summary>
    /// Starts a payment from a service chosen by the user. The extra parameter pair is kept for the
    /// favourites entry and also passed to the first input request.
    /// </summary>
    public bool StartNew(InputSourceItemClass itemPaySource, string sid, string eid, string vid, string nameOfPayService, string extParamName, string extParamValue)
    {
      Clear();
      _internalLastError = "";
      _itemPaySource = itemPaySource;
      _sid = sid;
      _eid = eid;
      _vid = vid;
      _name = nameOfPayService;
      _extparamname = extParamName;
      _extparamvalue = extParamValue;
      _command = "input";
      return SubmitCurrentStep(extParamName, extParamValue);
    }

    /// <summary>
    /// Only sets state; the caller must call SubmitCurrentStep next to send the verify request for
    /// this step.
    /// </summary>
    public void ChangeCurrentStep(string strNewStep)
    {
      _step = strNewStep;
      _command = "verify";
    }

    /// <summary>
    /// Sends the request matching _command and reports whether it left no error. If _command is
    /// none of the four handled values (for example "" or "schedule"), nothing is sent and the
    /// result is true.
    /// </summary>
    public bool SubmitCurrentStep(string extParamName = "", string extParamValue = "")
    {
      _internalLastError = "";
      // All three service ids and a source are required. Each request of the flow posts them or a
      // session built from them.
      if (_itemPaySource == null || _sid == "" || _eid == "" || _vid == "")
      {
        _internalLastError = "Internal paycast error\nОшибка сценария платежа\nПомилка сценарія платежу";
        return false;
      }
      // A step of "0" means the dialog has not passed input. This covers the value RequestInput
      // sets before its reply, and a reply that returns step "0" again.
      if (_step == "0")
        _command = "input";
      switch (_command)
      {
        case "input":
          RequestInput(extParamName, extParamValue);
          break;
        case "verify":
          RequestVerify();
          break;
        case "fee":
          RequestFee();
          break;
        case "register":
          RequestRegister();
          break;
      }
      return (_internalLastError == "");
    }

    /// <summary>
    /// Turns a payment that has reached the register command into a schedule template instead of
    /// registering it once. It sends the schedule type, day-of-week, day-of-month, now and until
    /// values and the overdraft flag as given.
    /// </summary>
    public bool SubmitSchedule(string strOldScheduleId,
    InputSourceItemClass itemAltSource, string strScheduleType, string strDow, string strDom, string strNow, string strUntil, string strCanUseOverdraft)
    {
      _internalLastError = "";
      if (_itemPaySource == null || _sid == "" || _eid == "" || _vid == "")
      {
        _internalLastError = "Internal paycast error\nОшибка сценария платежа\nПомилка сценарія платежу";
        return false;
      }
      // The schedule request sends _session, so it is only accepted while the dialog is at the
      // register command.
      if (_command != "register")
      {
        _internalLastError = "Internal scheduling error\nОшибка планирования платежа\nПомилка планування платежу";
        return false;
      }
      _itemAltSource = itemAltSource;
      _command = "schedule";
      RequestSchedule(strOldScheduleId, strScheduleType, strDow, strDom, strNow, strUntil, strCanUseOverdraft);
      bool b = (_internalLastError == "");
      // On failure the command goes back to "register", so the user can retry scheduling or
      // register the payment normally.
      if (!b)
        _command = "register";
      return b;
    }

    /// <summary>
    /// First approval stage: puts the registered payment into the basket for approval. A success
    /// clears _session, which moves the header and status properties into the waiting state.
    /// </summary>
    public bool ApprovePrepare()
    {
      _internalLastError = "";
      if (_payid == null || _payid == "")
      {
        _internalLastError = "Internal paycast error\nОшибка сценария платежа\nПомилка сценарія платежу";
        return false;
      }
      RequestApprovePrepare();
      return (_internalLastError == "");
    }

    /// <summary>
    /// Second approval stage: sends the code for _payid and, on success, stores it in _otp.
    /// </summary>
    public bool ApproveExecute(string approveOtp)
    {
      _internalLastError = "";
      if (_payid == null || _payid == "")
      {
        _internalLastError = "Internal paycast error\nОшибка сценария платежа\nПомилка сценарія платежу";
        return false;
      }
      RequestApproveExecute(approveOtp);
      return (_internalLastError == "");
    }

    /// <summary>
    /// Approves the schedule template created by SubmitSchedule with the given code.
    /// </summary>
    public bool ApproveSchedule(string approveOtp)
    {
      _internalLastError = "";
      if (_templateid == null || _templateid == "")
      {
        _internalLastError = "Internal scheduling error\nОшибка планирования платежа\nПомилка планування платежу";
        return false;
      }
      RequestApproveSchedule(approveOtp);
      return (_internalLastError == "");
    }

    /// <summary>
    /// Rebuilds fieldsCollection from the "fields" array of a step reply. Each field gets a cleaned
    /// prompt and its style object, flattened into a string and a dictionary. A missing or
    /// non-array "fields" leaves the collection empty without an error.
    /// </summary>
    private void ParseFields(string jsonstr)
    {
      fieldsCollection.Clear();
      // JObject.Parse throws on text that is not a JSON object, and that exception reaches the
      // caller of the public method.
      JObject joRoot = JObject.Parse(jsonstr);
      _internalLastError = ReceiverResponse.ErrorMessage(joRoot);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      JArray jaFields = null;
      int fieldsCount = 0;
      try
      {
        jaFields = (JArray)joRoot["fields"];
        fieldsCount = jaFields.Count;
      }
      catch (Exception ex)
      {
        jaFields = null;
        fieldsCount = 0;
      }
      if (fieldsCount == 0)
      {
        return;
      }
      // Only these style keys are read, in this order. Any other key in a field's style is
      // ignored, and the order here sets the order of pairs in pfc.style.
      var stylekeyvector = new string[]
      { "type","pragma","align","minlen","maxlen","min","max","allowed","currency","breaker","break","cells","show","format",
        "check","showif","f1","f2","f3","f4","f5","f6","f7","f8","f9","f10","f11","f12","f13","f14","f15",
        "f16","f17","f18","f19","f20","f21","f22","f23","f24","f25","f26","f27","f28","f29","f30",
        "f31","f32","f33","f34","f35","f36","f37","f38","f39","f40",
        "f41","f42","f43","f44","f45","f46","f47","f48","f49","f50",
        "step","subservices","payments","payments2","total","contacts","rowbreak","transport","schema",
        "free","busy","seats"
      };
      int styleiterations = stylekeyvector.Count();

      for (int i = 0; i < fieldsCount; i++)
      {
        JToken jtoField = jaFields[i];
        PaymentFieldClass pfc = new PaymentFieldClass();
        pfc.tag = (string)jtoField["tag"];
        pfc.type = (string)jtoField["type"];
        pfc.prompt = (string)jtoField["prompt"];
        pfc.ispayment = ((string)jtoField["ispayment"] == "1");
        pfc.istransact = ((string)jtoField["istransact"] == "1");
        pfc.style = "";
        pfc.style_type = "";
        pfc.style_pragma = "";
        pfc.value = (string)jtoField["value"];
        // validationValue starts as the server value and validationError as empty;
        // ValidateNewValue overwrites both later.
        pfc.validationValue = pfc.value;
        pfc.validationError = "";

        // Records the field's position in the server's "fields" array.
        pfc._currnum = i;
        string promptstr = StrUtilsClass.ClearHtmlTags(pfc.prompt);
        // Both break markers become line breaks and the bullet marker becomes a bullet character.
        // prompt_clearstr is the same text with the line breaks turned into spaces.
        promptstr = promptstr.Replace("[-]","\n").Replace("[|]","\n").Replace("[*]","•");
        pfc.prompt_readystr = promptstr;
        pfc.prompt_clearstr = promptstr.Replace("\n", " ");

        // For a prompt with several lines, the short label is the last non-empty line that does
        // not start with '('. For example, "Account[-](12 digits)" gives lines "Account" and "(12
        // digits)"; the scan from the end skips the bracketed one and picks "Account".
        string[] vekt = promptstr.Split('\n');
        int vektlen = vekt.Count();
        if (vektlen > 1)
        {
          string ps = "";
          for (int j = vektlen - 1; j >= 0; j--)
          {
            ps = vekt[j].Trim();
            if (ps != "" && ps[0] != '(')
            {
              pfc.prompt_clearstr = ps;
              break;
            }
          }
        }

        pfc.style_dict.Clear();
        JObject joStyle = null;
        try
        {
          // A field without "style" gives null here. Every key lookup below then throws and is
          // skipped, so style and style_dict stay empty. A non-object style fails this cast and
          // the outer catch leaves style as "".
          joStyle = (JObject)jtoField["style"];

          // If "style" exists, extract inner fields:
          int styleiterator = -1;
          string stylestr = "";
          string stylekey = "";
          string styleparam = "";
          styleiterator = 0;
          for (; styleiterator < styleiterations; styleiterator++)
          {
            try
            {
              stylekey = stylekeyvector[styleiterator];
              // A key that is absent gives null, and the Replace call throws. The inner catch
              // skips just that key, so only keys that are present reach pfc.style and style_dict.
              styleparam = (string)joStyle[stylekey];
              // Spaces become &nbsp; so that pfc.style stays a space-separated list of key=value
              // pairs. style_dict therefore holds the &nbsp; form too.
              styleparam = styleparam.Replace(" ", "&nbsp;");
              switch (stylekey)
              {
                // The type value is written without a key name, so it appears bare in pfc.style.
                // For example, {"type":"digits","minlen":"3"} gives "digits minlen=3", with
                // style_type "digits".
                case "type":
                  stylestr = stylestr + styleparam + " ";
                  pfc.style_type = styleparam;
                  break;
                case "pragma":
                  stylestr = stylestr + stylekey + "=" + styleparam + " ";
                  pfc.style_pragma = styleparam;
                  break;
                default:
                  stylestr = stylestr + stylekey + "=" + styleparam + " ";
                  break;
              }
              pfc.style_dict[stylekey] = styleparam;
            }
            catch (Exception ex1)
            {
              stylekey = "";
              styleparam = "";
            }
          }
          pfc.style = stylestr.Trim();
        }
        catch (Exception exs)
        {
          joStyle = null;
        }

        fieldsCollection.Add(pfc);
      }
      stylekeyvector = null;
    }

    /// <summary>
    /// Asks the server to build a template from an earlier operation. From its "templatedata" it
    /// takes the service ids, the name and the list of saved field values. A missing template
    /// object returns with no error set.
    /// </summary>
    private void RequestPreload(string idOldPay)
    {
      if (idOldPay == "")
        return;

      var _content12 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "Payment"),
        new KeyValuePair<string, string>("appdata[method]", "createPayTemplate"),
        new KeyValuePair<string, string>("opid", idOldPay),
      });
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content12);
      _content12 = null;

      // The error check follows the same pattern as the other Request methods: the server's error
      // text goes to _internalLastError and to the wait page.
      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }

      JObject joTemplateData = null;
      try
      {
        joTemplateData = (JObject)joResponse["templatedata"];
      }
      catch (Exception ex)
      {
        joTemplateData = null;
      }
      if (joTemplateData == null)
      {
        return;
      }

      // _isloaded is set here only. It makes RequestRegister and RequestSchedule skip adding the
      // service to favourites, since it came from an earlier operation. The extra parameter pair
      // is emptied because a template carries none.
      try
      {
        _sid = (string)joTemplateData["sid"];
        _eid = (string)joTemplateData["eid"];
        _vid = (string)joTemplateData["vid"];
        _name = (string)joTemplateData["pname"];
        _extparamname = "";
        _extparamvalue = "";
        _isloaded = true;
      }
      catch (Exception exv)
      {
        _sid = "";
        _eid = "";
        _vid = "";
        _name = "";
        _extparamname = "";
        _extparamvalue = "";
        _isloaded = false;
        return;
      }

      JArray jaContent = null;
      int tagCount = 0;
      try
      {
        jaContent = (JArray)joTemplateData["content"];
        tagCount = jaContent.Count;
      }
      catch (Exception ext)
      {
        jaContent = null;
        tagCount = 0;
      }
      if (tagCount == 0)
      {
        return;
      }
      // The saved values are kept in server order. RequestInput posts each non-blank one as
      // templateContent[].
      tagsPreloaded = new string[tagCount];
      string valstr = "";
      for (int j = 0; j < tagCount; j++)
      {
        valstr = (string)jaContent[j];
        tagsPreloaded[j] = valstr;
      }
    }

    /// <summary>
    /// Same steps as RequestPreload, but it asks the schedule controller for a template by id and
    /// also reads the template's schedule and source details.
    /// </summary>
    private void RequestPreloadSchedule(string idOldSchedule)
    {
      if (idOldSchedule == "")
        return;

      var _content12 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
        new KeyValuePair<string, string>("appdata[method]", "showTemplate"),
        new KeyValuePair<string, string>("templateid", idOldSchedule),
      });
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content12);
      _content12 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }

      JObject joTemplateData = null;
      try
      {
        joTemplateData = (JObject)joResponse["templatedata"];
      }
      catch (Exception ex)
      {
        joTemplateData = null;
      }
      if (joTemplateData == null)
      {
        return;
      }

      try
      {
        _sid = (string)joTemplateData["sid"];
        _eid = (string)joTemplateData["eid"];
        _vid = (string)joTemplateData["vid"];
        _name = (string)joTemplateData["pname"];
        _extparamname = "";
        _extparamvalue = "";
        _isloaded = true;
      }
      catch (Exception exv)
      {
        _sid = "";
        _eid = "";
        _vid = "";
        _name = "";
        _extparamname = "";
        _extparamvalue = "";
        _isloaded = false;
        return;
      }

      JArray jaContent = null;
      int tagCount = 0;
      try
      {
        jaContent = (JArray)joTemplateData["content"];
        tagCount = jaContent.Count;
      }
      catch (Exception ext)
      {
        jaContent = null;
        tagCount = 0;
      }
      if (tagCount == 0)
      {
        return;
      }
      tagsPreloaded = new string[tagCount];
      string valstr = "";
      for (int j = 0; j < tagCount; j++)
      {
        valstr = (string)jaContent[j];
        tagsPreloaded[j] = valstr;
      }

      // schedule_info is only rebuilt when the template has content entries. The early return for
      // an empty content list leaves it as it was.
      _schedule_info = null;
      _schedule_info = new PaymentScheduleInfoClass();
      try
      {
        _schedule_info.schedid = (string)joTemplateData["schedid"];
        _schedule_info.scheddow = (string)joTemplateData["scheddow"];
        _schedule_info.scheddom = (string)joTemplateData["scheddom"];
        _schedule_info.scheduntil = (string)joTemplateData["scheduntil"];
        _schedule_info.schedenablecredit = (string)joTemplateData["schedenablecredit"];
        _schedule_info.srctype = (string)joTemplateData["srctype"];
        _schedule_info.srcid = (string)joTemplateData["srcid"];
        _schedule_info.srcnumber = (string)joTemplateData["srcnumber"];
        _schedule_info.srccurrency = (string)joTemplateData["srccurrency"];
        _schedule_info.alttype = (string)joTemplateData["alttype"];
        _schedule_info.altid = (string)joTemplateData["altid"];
        _schedule_info.altnumber = (string)joTemplateData["altnumber"];
        _schedule_info.altcurrency = (string)joTemplateData["altcurrency"];
      }
      catch (Exception exv)
      {
        _schedule_info = null;
      }
    }

    /// <summary>
    /// Opens a new server session for the service. It first resets the step state, so a failed
    /// reply leaves _session empty and _step "0". A successful reply supplies session, next
    /// command, step, hint and the first fields.
    /// </summary>
    private void RequestInput(string extParamName = "", string extParamValue = "")
    {
      _session = "";
      _hint = "";
      _step = "0";
      _command = "input";
      _currency = "980";
      _amount = 0;
      _fee = 0;
      IList<KeyValuePair<string, string>> __post12 = new List<KeyValuePair<string, string>>
      {
        new KeyValuePair<string, string>("appdata[controller]", "Payment"),
        new KeyValuePair<string, string>("appdata[method]", "startPayment"),
        new KeyValuePair<string, string>("cmd", "input"),
        new KeyValuePair<string, string>("dst[type]", "payment"),
        new KeyValuePair<string, string>("dst[id]", ""),
        new KeyValuePair<string, string>("dst[num]", ""),
        new KeyValuePair<string, string>("dst[ccy]", ""),
        new KeyValuePair<string, string>("sid", _sid),
        new KeyValuePair<string, string>("eid", _eid),
        new KeyValuePair<string, string>("vid", _vid),
        new KeyValuePair<string, string>("dev", _itemPaySource.deviceid),
        new KeyValuePair<string, string>("addressid", _addressid),
        new KeyValuePair<string, string>("sessdata[paytype]", _itemPaySource.typesource),
        new KeyValuePair<string, string>("sessdata[payid]", _itemPaySource.idsource),
      };
      // The extra parameter pair is sent only when both parts are non-empty after trimming, and
      // then in trimmed form.
      if (extParamName != "" && extParamName != null && extParamName.Trim() != ""
        && extParamValue != "" && extParamValue != null && extParamValue.Trim() != "")
      {
        __post12.Add(new KeyValuePair<string, string>("paramname", extParamName.Trim()));
        __post12.Add(new KeyValuePair<string, string>("paramvalue", extParamValue.Trim()));
      }
      if (tagsPreloaded != null) // Preliminary filling for "copy operation":
      {
        int tagsPreloadedLen = tagsPreloaded.Length;
        for (int j = 0; j < tagsPreloadedLen; j++)
        {
          string valstr = tagsPreloaded[j];
          // Blank saved values are skipped instead of being posted as empty entries.
          if (valstr.Trim() == "")
            continue;
          __post12.Add(new KeyValuePair<string, string>("templateContent[]", valstr));
        }
      }
      FormUrlEncodedContent _content2 = new FormUrlEncodedContent(__post12);
      __post12 = null;
      Receiver rc = new Receiver();
      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content2);
      _content2 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }

      // A missing key in the reply gives null here, not an exception.
      _session = (string)joResponse["session"];
      _command = (string)joResponse["next"];
      _step = (string)joResponse["step"];
      _hint = (string)joResponse["hint"];

      // The full reply is parsed again for the field list.
      ParseFields(_response);
    }

    /// <summary>
    /// Posts the tag and value of each istransact field under consecutive indexes, then stores the
    /// next command, step and hint and the new field list. For example, fields A (transact), B
    /// (not) and C (transact) are sent as field[0]=A and field[1]=C with count 2.
    /// </summary>
    private void RequestVerify()
    {
      IDictionary<string, string> keyValPares = new Dictionary<string, string>();
      keyValPares["appdata[controller]"] = "Payment";
      keyValPares["appdata[method]"] = "nextStepPayment";
      keyValPares["PayData[cmd]"] = "verify";
      keyValPares["PayData[session]"] = _session;
      keyValPares["PayData[step]"] = _step;

      int fieldsCount = fieldsCollection.Count();
      int transIndex = 0;

      for (int i = 0; i < fieldsCount; i++)
      {
        PaymentFieldClass fieldInstance = fieldsCollection[i];
        if (fieldInstance.istransact == false)
          continue;
        keyValPares["PayData[field][" + transIndex.ToString() + "][tag]"] = fieldInstance.tag;
        keyValPares["PayData[field][" + transIndex.ToString() + "][value]"] = fieldInstance.value;
        transIndex++;
      }
      keyValPares["PayData[count]"] = transIndex.ToString();

      FormUrlEncodedContent _content3 = new FormUrlEncodedContent(keyValPares);
      keyValPares = null;
      Receiver rc = new Receiver();
      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content3);
      _content3 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      // The session from the input reply stays in use; verify replies do not replace it.
      _command = (string)joResponse["next"];
      _step = (string)joResponse["step"];
      _hint = (string)joResponse["hint"];

      ParseFields(_response);
    }

    /// <summary>
    /// Sends the same transact fields as RequestVerify, but to the fee method. The reply gives
    /// currency, amount, fee and next command, and the step, hint and fields are cleared. After
    /// this the header properties follow _command only.
    /// </summary>
    private void RequestFee()
    {
      IDictionary<string, string> keyValPares = new Dictionary<string, string>();
      keyValPares["appdata[controller]"] = "Payment";
      keyValPares["appdata[method]"] = "nextStepFeePayment";
      keyValPares["PayData[cmd]"] = "fee";
      keyValPares["PayData[session]"] = _session;
      keyValPares["PayData[step]"] = _step;

      int fi_ = -1;
      int fieldsCount = fieldsCollection.Count();
      int transIndex = 0;

      fi_ = 0;
      for (; fi_ < fieldsCount; fi_++)
      {
        PaymentFieldClass fieldInstance = fieldsCollection[fi_];
        if (fieldInstance.istransact == false)
          continue;
        keyValPares["PayData[field][" + transIndex.ToString() + "][tag]"] = fieldInstance.tag;
        keyValPares["PayData[field][" + transIndex.ToString() + "][value]"] = fieldInstance.value;
        transIndex++;
      }
      keyValPares["PayData[count]"] = transIndex.ToString();

      FormUrlEncodedContent _content4 = new FormUrlEncodedContent(keyValPares);
      keyValPares = null;
      Receiver rc = new Receiver();
      string _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content4);
      _content4 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      _currency = (string)joResponse["currency"];
      // StrToInt turns the reply strings into whole numbers for amount_formattedstr and
      // fee_formattedstr.
      _amount = StrUtilsClass.StrToInt((string)joResponse["amount"]);
      _fee = StrUtilsClass.StrToInt((string)joResponse["fee"]);
      _command = (string)joResponse["next"];
      _step = "";
      _hint = "";
      fieldsCollection.Clear();
    }

    /// <summary>
    /// Registers the payment of the current session. The reply gives _payid and the final amount
    /// and fee, which is what ApprovePrepare and the basket states depend on.
    /// </summary>
    private void RequestRegister()
    {
      FormUrlEncodedContent _content6 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "Payment"),
        new KeyValuePair<string, string>("appdata[method]", "registerPayment"),
        new KeyValuePair<string, string>("cmd", "register"),
        new KeyValuePair<string, string>("session", _session),
      });
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content6);
      _content6 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }

      _payid = (string)joResponse["payid"];
      _currency = (string)joResponse["currency"];
      _amount = StrUtilsClass.StrToInt((string)joResponse["amount"]);
      _fee = StrUtilsClass.StrToInt((string)joResponse["commission"]);
      _command = (string)joResponse["next"];
      _step = "";
      _hint = "";
      fieldsCollection.Clear();

      // Adds a newly chosen service to the favourites menu. Its server errors are not shown or
      // stored, so a favourites failure does not fail the registration.
      if (!_isloaded)
        RequestAddToFavorites(false);
    }

    /// <summary>
    /// Posts the schedule parameters for the current session, with the alternative source when one
    /// is set. On success it stores _templateid and clears _payid, _command, step, hint and fields,
    /// so the header properties switch to the schedule states.
    /// </summary>
    private void RequestSchedule(string strOldScheduleId,
      string strScheduleType, string strDow, string strDom, string strNow, string strUntil, string strCanUseOverdraft)
    {
      IDictionary<string, string> __post17 = new Dictionary<string, string>();
      __post17["appdata[controller]"] = "PaymentSchedule";
      __post17["appdata[method]"] = "scheduleRegister";
      __post17["session"] = _session;
      // strOldScheduleId is passed on as given; the server receives it as "old".
      __post17["old"] = strOldScheduleId;
      __post17["sch"] = strScheduleType;
      __post17["dow"] = strDow;
      __post17["dom"] = strDom;
      __post17["now"] = strNow;
      __post17["until"] = strUntil;
      __post17["enablecredit"] = strCanUseOverdraft;
      __post17["versionsms"] = "1";
      // The alt[...] keys are always present and left empty without an alternative source.
      if (_itemAltSource == null)
      {
        __post17["alt[device]"] = "";
        __post17["alt[type]"] = "";
        __post17["alt[id]"] = "";
        __post17["alt[num]"] = "";
        __post17["alt[ccy]"] = "";
      }
      else
      {
        __post17["alt[device]"] = _itemAltSource.deviceid;
        __post17["alt[type]"] = _itemAltSource.typesource;
        __post17["alt[id]"] = _itemAltSource.idsource;
        __post17["alt[num]"] = _itemAltSource.numbersource;
        __post17["alt[ccy]"] = _itemAltSource.currency;
      }
      FormUrlEncodedContent _content7 = new FormUrlEncodedContent(__post17);
      __post17 = null;
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content7);
      _content7 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }

      _templateid = (string)joResponse["templateid"];
      vNotSms = (string)joResponse["notsms"];
      _payid = "";
      _command = "";
      _step = "";
      _hint = "";
      fieldsCollection.Clear();

      // As in RequestRegister, only services that were not preloaded from an earlier operation are
      // added to favourites, without showing errors.
      if (!_isloaded)
        RequestAddToFavorites(false);
    }

    /// <summary>
    /// Posts the service name, ids and extra parameter pair as one JSON text built by string
    /// concatenation. Each value has every double quote doubled before it is placed between quotes.
    /// With boolPopupError false, the reply is parsed but its error is neither stored nor shown.
    /// </summary>
    private void RequestAddToFavorites(bool boolPopupError = true)
    {
      string strPhoneDet = "{\"name\":\"" + _name.Replace("\"", "\"\"")
        + "\",\"sid\":\"" + _sid.Replace("\"", "\"\"")
        + "\",\"eid\":\"" + _eid.Replace("\"", "\"\"")
        + "\",\"vid\":\"" + _vid.Replace("\"", "\"\"")
        + "\",\"paramname\":\"" + _extparamname.Replace("\"", "\"\"")
        + "\",\"paramvalue\":\"" + _extparamvalue.Replace("\"", "\"\"")
        + "\"}";

      FormUrlEncodedContent _content8 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "ClientMenuPayment"),
        new KeyValuePair<string, string>("appdata[method]", "addPaymenttoMenu"),
        new KeyValuePair<string, string>("payment", strPhoneDet),
      });
      Receiver rc = new Receiver();
      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content8);
      _content8 = null;

      JObject joResponse = JObject.Parse(_response);
      if (boolPopupError)
      {
        _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
        if (_internalLastError != "")
        {
          ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
          return;
        }
      }
    }

    /// <summary>
    /// Basket counters from the last ApprovePrepare reply. They are reset to "0" at the start of
    /// each call and not touched by Clear.
    /// </summary>
    public string basket_count = "0";
    public string basket_countapp = "0";

    /// <summary>
    /// Registers _payid in the basket with a count of 1. The call counts as failed unless the reply
    /// reports "1" in count or in countapp, in which case the not-paid message is stored and shown.
    /// </summary>
    private void RequestApprovePrepare()
    {
      _otp = "";
      basket_count = "0";
      basket_countapp = "0";

      FormUrlEncodedContent _content9 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
        new KeyValuePair<string, string>("appdata[method]", "basketRegister"),
        new KeyValuePair<string, string>("cmd", "basregister"),
        new KeyValuePair<string, string>("count", "1"),
        new KeyValuePair<string, string>("versionsms", "1"),
        new KeyValuePair<string, string>("id[]", _payid),
      });
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content9);

      _content9 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      basket_count = (string)joResponse["count"];
      basket_countapp = (string)joResponse["countapp"];
      // The check fails only when neither counter equals "1". For example, count "0" with countapp
      // "1" passes.
      if (basket_count != "1" && basket_countapp != "1")
      {
        _internalLastError = LocalesClass.GetMessage("MsgErr_PayNotPayd");
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      // Approvement key stays empty until the OTP is confirmed:
      _otp = "";
      _session = ""; // For more safety only
    }

    /// <summary>
    /// Sends the user's code for _payid. The server must report count "1", otherwise the
    /// not-approved message is stored and shown. _otp is cleared first, so a failed attempt never
    /// keeps an earlier code.
    /// </summary>
    private void RequestApproveExecute(string strOtp)
    {
      _otp = "";

      FormUrlEncodedContent _content10 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "PaymentBasket"),
        new KeyValuePair<string, string>("appdata[method]", "basketApprove"),
        new KeyValuePair<string, string>("cmd", "basapprove"),
        new KeyValuePair<string, string>("count", "1"),
        new KeyValuePair<string, string>("id[]", _payid),
        new KeyValuePair<string, string>("otp", strOtp),
      });
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content10);
      _content10 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      if ((string)joResponse["count"] != "1")
      {
        _internalLastError = LocalesClass.GetMessage("MsgErr_PayNotApproved");
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      // There we go:
      _session = ""; // For more safety only
      // Setting _otp last moves the status properties to the approved state only after every check
      // has passed.
      _otp = strOtp;
    }

    /// <summary>
    /// Unlike RequestApproveExecute, the reply is not checked for a count; only an error message
    /// makes it fail.
    /// </summary>
    private void RequestApproveSchedule(string strOtp)
    {
      _otp = "";

      FormUrlEncodedContent _content13 = new FormUrlEncodedContent(new[]
      {
        new KeyValuePair<string, string>("appdata[controller]", "PaymentSchedule"),
        new KeyValuePair<string, string>("appdata[method]", "scheduleApprove"),
        new KeyValuePair<string, string>("templateid", _templateid),
        new KeyValuePair<string, string>("payid", ""),
        new KeyValuePair<string, string>("otp", strOtp),
      });
      Receiver rc = new Receiver();

      var _response = rc.SendAndReceiveDoc("POST", ReceiverResponse.serverUrl, "", _content13);
      _content13 = null;

      JObject joResponse = JObject.Parse(_response);
      _internalLastError = ReceiverResponse.ErrorMessage(joResponse);
      if (_internalLastError != "")
      {
        ValsaTo.App.RootPg.SetWaitPageError(_internalLastError);
        return;
      }
      // There we go:
      _session = ""; // For more safety only
      _otp = strOtp;
    }

    /// <summary>
    /// Returns the first field whose tag matches exactly, or null if no field matches.
    /// </summary>
    public PaymentFieldClass GetFieldByTagName(string tagName)
    {
      foreach (var item in fieldsCollection)
      {
        if (item.tag == tagName)
        {
          return item;
        }
      }
      return null;
    }
    /// <summary>
    /// Returns "" when no field has the tag; a matching field's value is returned as it is.
    /// </summary>
    public string GetTagValueByTagName(string tagName)
    {
      foreach (var item in fieldsCollection)
      {
        if (item.tag == tagName)
        {
          return item.value;
        }
      }
      return "";
    }

    public string ValidateNewValue(string tagName, string newStrValue, string[] newStrVector = null, bool hasErrorAlready = false)
    {
      PaymentFieldClass fieldInstance = GetFieldByTagName(tagName);
      if (fieldInstance == null)
        return string.Format(LocalesClass.GetMessage("MsgErr_TagNotFound"), tagName);

      string tmpValidationError = "";
      string tmpPragmaValue = fieldInstance.GetStyleParam_String("pragma").Trim();
      string vNewValue_String = newStrValue;
      // A null value counts as length 0, so the text check accepts it unless minlen is set.
      long vNewValueLen = (vNewValue_String == null ? 0 : vNewValue_String.Length);

      Action ActionNeperem = () =>
      {
        char vchar;
        string[] av = tmpPragmaValue.Split('+');
        if (tmpPragmaValue != "" && av.Length > 0 && !av.Contains("Any"))
        {
          for (int i = 0; i < vNewValueLen; i++)
          {
            vchar = vNewValue_String[i];
            if ((StrUtilsClass.CharsSpace.Contains(vchar) && (av.Contains("Space") || av.Contains("Text")))
              || (StrUtilsClass.CharsNum.Contains(vchar) && (av.Contains("Num") || av.Contains("Text")))
              || (StrUtilsClass.CharsPunkt.Contains(vchar) && (av.Contains("Punkt") || av.Contains("Text")))
              || (StrUtilsClass.CharsExtxt.Contains(vchar) && (av.Contains("Extxt") || av.Contains("Text")))
              || (StrUtilsClass.CharsQuot.Contains(vchar) && av.Contains("Quot"))
              || (StrUtilsClass.CharsParen.Contains(vchar) && av.Contains("Paren"))
              || (StrUtilsClass.CharsSpec.Contains(vchar) && av.Contains("Spec"))
              || (StrUtilsClass.CharsAcct.Contains(vchar) && av.Contains("Acct"))
              || (StrUtilsClass.CharsAlfaL.Contains(vchar) && (av.Contains("AlfaL") || av.Contains("Alfa") || av.Contains("Text")))
              || (StrUtilsClass.CharsAlfaC.Contains(vchar) && (av.Contains("AlfaC") || av.Contains("Alfa") || av.Contains("Text"))))
              continue;
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IllegalChar"), fieldInstance.prompt_clearstr, vchar);
            break;
          }
        }
        av = null;
        if (tmpValidationError != "")
        {
          return;
        }
        long vMinLen = fieldInstance.GetStyleParam_Long("minlen");
        long vMaxLen = fieldInstance.GetStyleParam_Long("maxlen");
        if (vMinLen > 0 && vNewValueLen < vMinLen)
        {
          tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_TextTooShort"), fieldInstance.prompt_clearstr, vNewValueLen, vMinLen);
          return;
        }
        if (vMaxLen > 0 && vNewValueLen > vMaxLen)
        {
          tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_TextTooLong"), fieldInstance.prompt_clearstr, vNewValueLen, vMaxLen);
          return;
        }
        return;
      };

      // Digit check. Spaces are removed first, and the stripped string is the value stored on
      // success. For example, "1 234" becomes "1234". This path expects a non-null value.
      Action ActionCislo = () =>
        {
          vNewValue_String = vNewValue_String.Replace(" ", "").Trim();
          vNewValueLen = vNewValue_String.Length;
          switch (tmpPragmaValue)
          {
            case "LastLetter":
              if (vNewValueLen > 50)
                tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IllegalLastLtr"), fieldInstance.prompt_clearstr);
              break;
            case "Card":
              if (vNewValueLen != 16 || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String))
                tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotACard"), fieldInstance.prompt_clearstr);
              break;
            case "BankAccount":
              if (vNewValueLen < 8 || vNewValueLen > 14 || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String))
                tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotAnAccount"), fieldInstance.prompt_clearstr);
              break;
            case "TaxCode":
              if ((vNewValueLen != 8 && vNewValueLen != 10) || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String))
                tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotATaxCode"), fieldInstance.prompt_clearstr);
              break;
            case "PhoneNumber":
              // The length test comes first, so Substring only runs on a 12-character value. The
              // value must also be all digits and start with "380".
              if (vNewValueLen != 12 || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String) || vNewValue_String.Substring(0, 3) != "380")
                tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotAPhoneUA"), fieldInstance.prompt_clearstr);
              break;
            case "Counter":
              if (vNewValueLen > 12 || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String))
                tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotACounter"), fieldInstance.prompt_clearstr);
              break;
            default:
              if (fieldInstance.style_type == "counter")
              {
                if (vNewValueLen > 12 || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String))
                  tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotACounter"), fieldInstance.prompt_clearstr);
              }
              else
              {
                if (vNewValueLen > 38 || !StrUtilsClass.StrIsDigitsOnly(vNewValue_String))
                  tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_NotADigits"), fieldInstance.prompt_clearstr);
              }
              break;
          }
          if (tmpValidationError != "")
          {
            return;
          }
          // The min and max bounds are compared with the number built from the digits only. Each
          // bound applies only when that style parameter is not an empty string.
          long vInputNumber = StrUtilsClass.StrToInt(StrUtilsClass.StrToDigitsOnly(vNewValue_String));
          if (fieldInstance.GetStyleParam_String("min") != "")
          {
            long vMinValue = fieldInstance.GetStyleParam_Long("min");
            if (vInputNumber < vMinValue)
            {
              tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_ValueTooSmall"), fieldInstance.prompt_clearstr, vMinValue);
              return;
            }
          }
          if (fieldInstance.GetStyleParam_String("max") != "")
          {
            long vMaxValue = fieldInstance.GetStyleParam_Long("max");
            if (vInputNumber > vMaxValue)
            {
              tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_ValueTooBig"), fieldInstance.prompt_clearstr, vMaxValue);
              return;
            }
          }
        };

      // Used for list and table fields. A null vector is an error. Element i is validated against
      // the field whose tag is in style parameter "f" followed by i+1, and elements without such a
      // mapping are skipped. For example, with f1="acc" and f2 empty, only the first element is
      // checked, against field "acc". The first failure stops the loop.
      Action ActionMnozh = () =>
        {
          if (newStrVector == null)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_WithoutChoice"), fieldInstance.prompt_clearstr);
            return;
          }
          for (int i = 0; i < newStrVector.Length; i++)
          {
            int sub = i + 1;
            string subTagName = fieldInstance.GetStyleParam_String("f" + sub.ToString());
            if (subTagName == "")
              continue;
            string subValue = newStrVector[i];
            tmpValidationError = ValidateNewValue(subTagName, subValue);
            if (tmpValidationError != "")
              break;
          }
        };

      // Used for car fields. The number of chosen seats is checked against max, then the "seats"
      // sub-field is validated with the count and the seats joined by ';'. For example,
      // ["3A","4B"] becomes "2;3A;4B".
      Action ActionVozla = () =>
        {
          if (newStrVector == null)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_WithoutSeats"), fieldInstance.prompt_clearstr);
            return;
          }
          long vSum = newStrVector.Length;
          if (fieldInstance.GetStyleParam_String("max") != "")
          {
            long vMaxValue = fieldInstance.GetStyleParam_Long("max");
            if (vSum > vMaxValue)
            {
              tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_TooManySeats"), fieldInstance.prompt_clearstr, vMaxValue);
              return;
            }
          }
          string subTagName = fieldInstance.GetStyleParam_String("seats");
          string subValue = vSum.ToString() + ";" + string.Join(";", newStrVector);
          tmpValidationError = ValidateNewValue(subTagName, subValue);
        };

      Action ActionDeneg = () =>
        {
          if (fieldInstance.style_pragma == "ReadOnly")
            return;
          long vInputNumber = StrUtilsClass.StrToInt(vNewValue_String);
          if (vInputNumber <= 0)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IllegalAmount"), fieldInstance.prompt_clearstr, StrUtilsClass.MoneyIntStrToMoneyStr(vNewValue_String));
            return;
          }
          string vMinValueStr = fieldInstance.GetStyleParam_String("min");
          if (vMinValueStr != "")
          {
            long vMinValue = fieldInstance.GetStyleParam_Long("min");
            if (vInputNumber < vMinValue)
            {
              tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_ValueTooSmall"), fieldInstance.prompt_clearstr, StrUtilsClass.MoneyIntStrToMoneyStr(vMinValueStr));
              return;
            }
          }
          string vMaxValueStr = fieldInstance.GetStyleParam_String("max");
          if (vMaxValueStr != "")
          {
            long vMaxValue = fieldInstance.GetStyleParam_Long("max");
            if (vInputNumber > vMaxValue)
            {
              tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_ValueTooBig"), fieldInstance.prompt_clearstr, StrUtilsClass.MoneyIntStrToMoneyStr(vMaxValueStr));
              return;
            }
          }
        };

      // Composite amount with three parts. A hasErrorAlready flag from the caller becomes an error
      // for this field. A vector of any length other than 3 passes with no checks. Otherwise the
      // parts go to the sub-fields named by total, payments and payments2, in that order, stopping
      // at the first failure.
      Action ActionPayFMAF = () =>
        {
          if (hasErrorAlready)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IncorrectValue"), fieldInstance.prompt_clearstr);
            return;
          }
          if (newStrVector == null || newStrVector.Length != 3)
            return;
          string subFieldName = fieldInstance.GetStyleParam_String("total");
          string subFieldValue = newStrVector[0];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
          if (tmpValidationError != "")
            return;
          subFieldName = fieldInstance.GetStyleParam_String("payments");
          subFieldValue = newStrVector[1];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
          if (tmpValidationError != "")
            return;
          subFieldName = fieldInstance.GetStyleParam_String("payments2");
          subFieldValue = newStrVector[2];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
        };

      // Same as the three-part form, but with two parts: the total and payments sub-fields. A
      // vector that is not exactly two long passes unchecked.
      Action ActionPayFMAFD = () =>
        {
          if (hasErrorAlready)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IncorrectValue"), fieldInstance.prompt_clearstr);
            return;
          }
          if (newStrVector == null || newStrVector.Length != 2)
            return;
          string subFieldName = fieldInstance.GetStyleParam_String("total");
          string subFieldValue = newStrVector[0];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
          if (tmpValidationError != "")
            return;
          subFieldName = fieldInstance.GetStyleParam_String("payments");
          subFieldValue = newStrVector[1];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
        };

      Action ActionPayFMAFE = () =>
        {
          if (hasErrorAlready)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IncorrectValue"), fieldInstance.prompt_clearstr);
            return;
          }
          if (newStrVector == null || newStrVector.Length != 2)
            return;
          string subFieldName = fieldInstance.GetStyleParam_String("total");
          string subFieldValue = newStrVector[0];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
          if (tmpValidationError != "")
            return;
          subFieldName = fieldInstance.GetStyleParam_String("payments");
          subFieldValue = newStrVector[1];
          tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
        };

      // Two-part counter check, with the same rules as the two-part amount forms: hasErrorAlready
      // fails the field, and only a two-element vector is passed on to the total and payments
      // sub-fields.
      Action ActionCntComplex = () =>
      {
        if (hasErrorAlready)
        {
          tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IncorrectValue"), fieldInstance.prompt_clearstr);
          return;
        }
        if (newStrVector == null || newStrVector.Length != 2)
          return;
        string subFieldName = fieldInstance.GetStyleParam_String("total");
        string subFieldValue = newStrVector[0];
        tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
        if (tmpValidationError != "")
          return;
        subFieldName = fieldInstance.GetStyleParam_String("payments");
        subFieldValue = newStrVector[1];
        tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
      };

      Action ActionPayFMACE = () =>
      {
        if (hasErrorAlready)
        {
          tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IncorrectValue"), fieldInstance.prompt_clearstr);
          return;
        }
        if (newStrVector == null || newStrVector.Length != 2)
          return;
        string subFieldName = fieldInstance.GetStyleParam_String("total");
        string subFieldValue = newStrVector[0];
        tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
        if (tmpValidationError != "")
          return;
        subFieldName = fieldInstance.GetStyleParam_String("payments");
        subFieldValue = newStrVector[1];
        tmpValidationError = ValidateNewValue(subFieldName, subFieldValue);
      };

      // Only reports the error flag passed in by the caller; the value itself is not inspected.
      Action ActionBankrutCounrt = () =>
        {
          if (hasErrorAlready)
          {
            tmpValidationError = string.Format(LocalesClass.GetMessage("MsgErr_IncorrectValue"), fieldInstance.prompt_clearstr);
          }
        };

      // Dispatches on style_type, and for money and counter types also on style_pragma.
      string ftype = fieldInstance.style_type;
      switch (ftype)
      {
        case "text": ActionNeperem(); break;
        case "digits": ActionCislo(); break;
        case "account": ActionNeperem(); break;
        case "money":
          switch (fieldInstance.style_pragma)
          {
            case "FMAF":
              ActionPayFMAF();
              break;
            case "FMAFD":
              ActionPayFMAFD();
              break;
            case "FMAFE":
              ActionPayFMAFE();
              break;
            default:
              ActionDeneg();
              break;
          }
          break;
        case "list": ActionMnozh(); break;
        case "table": ActionMnozh(); break;
        case "counter":
          switch (fieldInstance.style_pragma)
          {
            case "FMCNTCOMPLEX":
              ActionCntComplex();
              break;
            case "FMACE":
              ActionPayFMACE();
              break;
            case "FMCNT":
              ActionBankrutCounrt();
              break;
            case "OBCNTWATER":
              ActionBankrutCounrt();
              break;
            default:
              ActionCislo();
              break;
          }
          break;
        case "car": ActionVozla(); break;
        // These types have no checks; their value is accepted and stored as given.
        case "hidden": break;
        case "date": break;
        case "interval": break;
        case "label": break;
        case "button": break;
        // An unknown type is reported as an error, so its value is never stored.
        default: tmpValidationError = "ERROR: Unknown validation method for " + fieldInstance.style_type; break;
      }
      // On failure the rejected input is kept in validationValue and value is left unchanged. On
      // success both validation fields are cleared and value takes the possibly stripped string.
      // Composite types store newStrValue itself here, since only the digit check changes
      // vNewValue_String.
      if (tmpValidationError != "")
      {
        fieldInstance.validationError = tmpValidationError;
        fieldInstance.validationValue = newStrValue;
      }
      else
      {
        fieldInstance.validationError = "";
        fieldInstance.validationValue = "";
        fieldInstance.value = vNewValue_String;
      }
      return tmpValidationError;
    }
  }
}
