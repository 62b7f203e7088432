/**
 * "Оплата счетов" - классы.
 */
#define WORK
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Essentials;
using Plugin.Connectivity;
using Newtonsoft.Json;
using DalroNo;
using NordaLia;
using Cards;
using Cards.Payments;
using Cards.Utils;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Xamarin.Forms;
using Cards.Data;
using System.Security.Cryptography;
using LocalesClass = Cards.LocalesClass;
#pragma warning disable CS0168

namespace ValsaTo
{
    /***
     * Ввод денежных сумм для ПФ.
     **/
    public class InputMoneyFamilyAFSubView : ContentView
    {
        /// <summary>
        /// Currency code shown beside the amount and appended to the debt prompt; SetValue resets
        /// it to "UAH" on every successful parse.
        /// </summary>
        string vCurrencyISO = "UAH";
        /// <summary>
        /// Item identifier taken from the first part of the SetValue string; GetValuePF puts it in
        /// front of the amount.
        /// </summary>
        string vItemId = "";
        /// <summary>
        /// Pay mode from the fourth part of the SetValue string. In SetValue, "1" shows the
        /// editable entry and any other value shows the read-only label. In the getters, "2" moves
        /// the amount from GetValuePF to GetValuePFS.
        /// </summary>
        string vPayMode = "";
        /// <summary>
        /// Callers read this after SetValue. It stays true when the input string could not be split
        /// into exactly four parts, and in that case no field of the view is changed.
        /// </summary>
        public bool HasValidationError = false;
        Label lblElementPrompt;
        Label lblInfo;
        /// <summary>
        /// Editable row: the amount entry plus its currency label. It is shown together with bxLine
        /// when pay mode is "1".
        /// </summary>
        StackLayout slMoneyText;
        Entry entryMoneyText;
        BoxView bxLine;
        Label lblCurrency;
        BoxView pxLine;
        /// <summary>
        /// Read-only row: the formatted amount label plus its currency label. It is shown together
        /// with pxLine when pay mode is anything other than "1". It starts hidden.
        /// </summary>
        StackLayout slLabelMoney;
        Label lblMoneyText;
        Label lblCurrencyText;
        /***
         * Конструктор.
         * @return.
         **/
        public InputMoneyFamilyAFSubView()
        {
            lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0), }, "HTS", "CentralPanel_Text", "40");
            lblInfo = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0), }, "HTS", "CentralPanel_Text", "36");
            bxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null);
            lblCurrency = DalroNo.CreatorClass.CreatorLabel(new Label(), "HE,VTC", "CentralPanel_Text", "55");
            // Underline for the read-only row. It starts hidden and uses the "InputLine_Color"
            // value from PrgConstants, so both display modes end in a line.
            pxLine = new BoxView { IsVisible = false, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")), };
            lblMoneyText = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0), }, "HS,VE,VTC", "CentralPanel_Text", "70");
            lblCurrencyText = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0), }, "HFE,VE,VTC", "CentralPanel_Text", "55");
            // Created hidden, so before any SetValue call only the editable row is visible.
            slLabelMoney = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, IsVisible = false, Children = { lblMoneyText, lblCurrencyText, }, }, "OH");
            // The TextChanged handler is attached here, so every later assignment to this entry's
            // Text, including the ones in SetValue, goes through InputSummaTextChanged.
            entryMoneyText = DalroNo.CreatorClass.CreatorEntry(new ExtendedEntry() { Text = "0", }, "HFE,HTS", "Numeric", "70", "", null, InputSummaTextChanged);
            slMoneyText = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, Children = { entryMoneyText, lblCurrency, }, }, "OH");
            // Children go in vertical order: prompt, debt info, editable row with its line, then
            // read-only row with its line. SetValue only switches which pair of rows is visible.
            this.Content = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, Children = { lblElementPrompt, lblInfo, slMoneyText, bxLine, slLabelMoney, pxLine, }, }, null, "ListInto_Background"); // Основной контейнер.
            // Starts the entry at "0", so GetValueTotal has a defined value even if SetValue never
            // succeeds.
            entryMoneyText.Text = "0";
            lblCurrency.Text = "UAH";
            lblCurrencyText.Text = lblCurrency.Text;
        }
        /***
         * Обработка события "Изменение содержимого поля ввода суммы".
         * @param sender - объект-инициатор.
         * @param e - дополнительная информация.
         * @return.
         **/
        private void InputSummaTextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler is bound only to the money entry, so the cast always targets that entry.
            Entry entry = (Entry)sender;
            // The new text is normalised through StrToMoneyStr. It is written back only when the
            // normalised text differs, so the TextChanged raised by that write-back sees equal
            // text and does not loop, as long as the normalised form maps to itself.
            string vS = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != vS)
            {
                entry.Text = vS;
            }
        }
        /***
         * Установить значение поля.
         * @param vValue - значение.
         * @return.
         **/
        public void SetValue(string vValue)
        {
            // The flag is set pessimistically first, so every early exit below leaves it reporting
            // an error.
            HasValidationError = true; // Ошибка - в результате парсинга, с предположением об ошибке при выходе из метода.
            // IndexOf must be greater than zero, so a string whose first character is ';' is
            // rejected even if it contains further separators. A null or empty string is rejected
            // as well.
            if (vValue != null && vValue != "" && vValue.IndexOf(";") > 0)
            {
                String[] t = vValue.Split(';');
                // The expected layout is id;title;charged;mode. For example, "12;water;-1500;1"
                // gives four parts, while three or five parts leave the view untouched.
                if (t.Length == 4)
                {
                    HasValidationError = false; // Ошибок не возникло.
                    // Only these assignments change state from the input. Everything below is
                    // derived from them.
                    vItemId = t[0];
                    // The title is upper-cased with the invariant culture, so the result does not
                    // depend on the device language.
                    lblElementPrompt.Text = t[1].ToUpperInvariant();
                    string vCharged = t[2];
                    vPayMode = t[3];
                    vCurrencyISO = "UAH";
                    lblCurrency.Text = vCurrencyISO;
                    lblCurrencyText.Text = lblCurrency.Text;
                    // An empty charged part is treated as zero, so it produces the no-debt prompt
                    // rather than a parse of an empty string.
                    if (vCharged == null || vCharged == "")
                    {
                        vCharged = "0";
                    }
                    // The charged amount is an integer in hundredths. The format below divides it
                    // by 100.
                    Int64 vI = StrUtilsClass.StrToInt(vCharged);
                    // Worked example: -1500 / 100.0 = -15.00. The group and decimal separators
                    // come from the current culture, because String.Format is given no culture.
                    string vPrompt = String.Format("{0:###,###,###,###,##0.00}", vI / 100.0);
                    // Three cases. A negative value is an overpayment shown without its minus
                    // sign, zero is the no-debt message, and a positive value is the charged
                    // amount with its currency. For -1500 the prompt is the "overpayed" text
                    // followed by "15.00 UAH".
                    if (vI < 0)
                    {
                        vPrompt = LocalesClass.GetMessage("overpayed") + " " + vPrompt.Replace("-", "") + " " + vCurrencyISO;
                    }
                    else if (vI == 0)
                    {
                        vPrompt = LocalesClass.GetMessage("nodebt");
                    }
                    else
                    {
                        vPrompt = LocalesClass.GetMessage("charged") + " " + vPrompt + " " + vCurrencyISO;
                    }
                    // The info line always shows the charge status in parentheses, whichever pay
                    // mode is chosen.
                    lblInfo.Text = "(" + vPrompt + ")";
                    // An overpayment is shown in the prompt but clamped to zero for the amount to
                    // pay. With -1500 the entry therefore starts at "0.00".
                    if (vI < 0)
                    {
                        vI = 0;
                    }
                    // The entry and the label get the same formatted amount, so either row shows
                    // the same value. The entry write then goes through InputSummaTextChanged.
                    string vSumma = String.Format("{0:###,###,###,###,##0.00}", vI / 100.0);
                    entryMoneyText.Text = vSumma;
                    // The label version is rich text built by StrToMoneyFmtStr, with a second size
                    // of 0.65 times the label's font size.
                    lblMoneyText.FormattedText = StrUtilsClass.StrToMoneyFmtStr(vSumma, 0.65 * lblMoneyText.FontSize);
                    // Only mode "1" lets the user edit the amount. Any other mode shows the fixed
                    // amount with the pxLine underline.
                    if (vPayMode == "1")
                    {
                        slLabelMoney.IsVisible = false;
                        pxLine.IsVisible = false;
                        slMoneyText.IsVisible = true;
                        bxLine.IsVisible = true;
                    }
                    else
                    {
                        // Read-only layout: the editable row and its line are hidden, and the
                        // label row and pxLine are shown.
                        slMoneyText.IsVisible = false;
                        bxLine.IsVisible = false;
                        slLabelMoney.IsVisible = true;
                        pxLine.IsVisible = true;
                    }
                } // Кол-во частей.
            } // Проверка корректности.
        }
        /***
         * Выдача значения, вводимого с помощью ПФ.
         * @return - значение.
         **/
        public string GetValuePF()
        {
            string vResult;
            // In mode "2" this method returns an empty string. That amount is reported only
            // through GetValuePFS, so each amount appears in exactly one of the two getters.
            if (vPayMode == "2")
            {
                vResult = "";
            }
            else
            {
                // The entry text is turned back into an integer by StrToMoneyInt.
                Int64 vI = CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
                // Zero or negative amounts give an empty result, so nothing is emitted for an
                // unpaid item.
                if (vI <= 0)
                {
                    vResult = "";
                }
                else
                {
                    // Result format is "itemId;amount". For item "12" and an amount of 15000 this
                    // gives "12;15000".
                    vResult = vItemId + ";" + vI.ToString();
                }
            }
            return (vResult);
        }
        /***
         * Выдача значения, вводимого с помощью ПФ.
         * @return - значение.
         **/
        public Int64 GetValuePFS()
        {
            // Stays 0 for every mode except "2".
            Int64 vResult = 0;
            // Mirror of GetValuePF: only mode "2" reports its amount here.
            if (vPayMode == "2")
            {
                vResult = CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
            }
            return (vResult);
        }
        /***
         * Выдача значения, вводимого с помощью ПФ.
         * @return - значение.
         **/
        public Int64 GetValueTotal()
        {
            // Returns the entry amount whatever the pay mode, so it equals the sum that GetValuePF
            // or GetValuePFS reports for this item.
            Int64 vResult = CommUtilsClass.StrToMoneyInt(entryMoneyText.Text);
            return (vResult);
        }
    } // Ввод денежных сумм для ПФ.
    /***
     * Ввод денежной суммы.
     **/
    public class InputMoneyView : ContentView
    {
        /// <summary>
        /// The page whose DoOnPaymentNext runs when the next element is a Button. When this is
        /// null, completing input there does nothing.
        /// </summary>
        public PaymentEntryPage EntryPage = null; // Страница ввода.
        /// <summary>
        /// Target of focus chaining in OnEntryCompleted. It is matched by its exact runtime type
        /// name, so a subclass of the listed views is not recognised.
        /// </summary>
        public View ElementNext = null; // Следующий элемент интерфейса ввода - для управления.
        /// <summary>
        /// Not read inside this class; it is kept for the page that collects the values.
        /// </summary>
        public string ElementName = ""; // Имя поля для платежного сервиса.
        public string ElementPrompt = ""; // Приглашение к вводу.
        public string ElementStyle = ""; // Стилистика.
        /// <summary>
        /// Holds the last result of GetValue.
        /// </summary>
        string vResult;
        // Интерфейс.
        Label lblElementPrompt;
        Entry entryMoneyText;
        Label lblCurrency;
        Label lblMoneyText;
        Label lblCurrencyText;
        BoxView bxLine;
        BoxView pxLine;
        StackLayout slMoneyText;
        StackLayout slLabelMoney;
        /***
         * Конструктор.
         * @return.
         **/
        public InputMoneyView()
        {
            lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 10, 0, 0), }, "HTS,FB", "CentralPanel_Text", "42");
            lblCurrency = DalroNo.CreatorClass.CreatorLabel(new Label(), "HE,VTC", "CentralPanel_Text", "75");
            lblMoneyText = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0), }, "HS,VE", "CentralPanel_Text", "100");
            lblCurrencyText = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 0, 0, 0), }, "HFE,VE", "CentralPanel_Text", "75");
            bxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView(), null, 0, null, true);
            pxLine = DalroNo.CreatorClass.CreatorEntryLine(new BoxView() { IsVisible = false, }, "InputLine_Color", 0, null, true);
            // Both handlers are attached here. Text changes are normalised, and Completed moves
            // focus along ElementNext.
            entryMoneyText = DalroNo.CreatorClass.CreatorEntry(new ExtendedEntry() { Text = "0", }, "HFE", "Numeric", "100", "", null, OnMoneyTextChanged, OnEntryCompleted);
            slMoneyText = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, Children = { entryMoneyText, lblCurrency, }, }, "OH");
            slLabelMoney = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, IsVisible = false, Children = { lblMoneyText, lblCurrencyText, }, }, "OH");
            StackLayout vStackStandard = new StackLayout // Структура.
            {
                Children = { lblElementPrompt, slMoneyText, bxLine, slLabelMoney, pxLine, },
            };
            // КПК: непосредственно интерфейс.
            this.Content = DalroNo.CreatorClass.CreatorStack(vStackStandard, null, "ListInto_Background"); // Стековая панель контейнер.
            // Initial state before SetValue: amount "0" with the "UAH" label on both rows.
            entryMoneyText.Text = "0";
            lblCurrency.Text = "UAH";
            lblCurrencyText.Text = lblCurrency.Text;
        }
        /***
         * Обработка события "Изменение содержимого поля ввода суммы".
         * @param sender - объект-инициатор.
         * @param e - дополнительная информация.
         * @return.
         **/
        private void OnMoneyTextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = (Entry)sender;
            string vS = CommUtilsClass.StrToMoneyStr(e.NewTextValue);
            if (entry.Text != vS)
            {
                entry.Text = vS;
            }
        }
        /***
         * Отработка события "Окончания ввода значения в поле".
         * @param sender - объект-инициатор.
         * @param e - дополнительная информация.
         * @return.
         **/
        void OnEntryCompleted(Object sender, EventArgs e)
        {
            // Drops focus first, so the keyboard of this entry closes before the next field asks
            // for focus after its delay.
            if (entryMoneyText.IsFocused == true)
            {
                try
                {
                    entryMoneyText.Unfocus();
                }
                catch { }
            }
            // With no next element, completing the input only unfocuses the entry.
            if (ElementNext != null)
            {
                string vType = "";
                try
                {
                    // Dispatch uses the type name string instead of type tests. Any name not
                    // listed in the switch, including a null-free but unknown view, falls through
                    // without action.
                    vType = ElementNext.GetType().Name;
                }
                catch (Exception eA)
                {
                    vType = "";
                }
                // Text, integer and money views receive focus through their own DoActivateField. A
                // Button hands control to the page's DoOnPaymentNext.
                switch (vType)
                {
                    case "InputTextView":
                        InputTextView vInputTextView = (InputTextView)ElementNext;
                        vInputTextView.DoActivateField();
                        break;
                    case "InputIntegerView":
                        InputIntegerView vInputIntegerView = (InputIntegerView)ElementNext;
                        vInputIntegerView.DoActivateField();
                        break;
                    case "InputMoneyView":
                        InputMoneyView vInputMoneyView = (InputMoneyView)ElementNext;
                        vInputMoneyView.DoActivateField();
                        break;
                    case "Button":
                        if (EntryPage != null)
                        {
                            EntryPage.DoOnPaymentNext();
                        }
                        break;
                }
            }
        }
        /***
         * Активизировать элемент поля.
         * @return.
         **/
        public async void DoActivateField()
        {
            // This is async void, so callers cannot await it or observe its errors. Focus is
            // requested one second after the call. Exceptions from Focus are swallowed.
            await Task.Delay(1000); // Ожидание.
            try
            {
                // Focus is set on the inner entry, not on this view.
                entryMoneyText.Focus();
            }
            catch { }
        }
        /***
         * Установить значение поля.
         * @param vValue - значение.
         * @return.
         **/
        public void SetValue(string vValue)
        {
            lblElementPrompt.Text = ElementPrompt;
            // An empty or null value shows as zero rather than being parsed.
            if (vValue == null || vValue == "")
            {
                vValue = "0";
            }
            // The value is an integer in hundredths. For example, "2550" becomes 25.50 below.
            Int64 vI = StrUtilsClass.StrToInt(vValue);
            // Negative values are clamped, so the field never shows a negative amount.
            if (vI < 0)
            {
                vI = 0;
            }
            // The separators depend on the current culture, because no culture is passed to
            // String.Format.
            string vSumma = String.Format("{0:###,###,###,###,##0.00}", vI / 100.0);
            entryMoneyText.Text = vSumma;
            lblMoneyText.FormattedText = StrUtilsClass.StrToMoneyFmtStr(vSumma, 0.65 * lblMoneyText.FontSize);
            // Applies ElementStyle after the text is set. ElementStyle must not be null here,
            // because it is split directly.
            SetParamValue();
        }
        /***
        * Установить параметры значения.
        * @return.
        **/
        public void SetParamValue()
        {
            String[] vT1 = ElementStyle.Split(' ');
            foreach (string vS in vT1)
            {
                if (vS != null && vS != "" && vS.IndexOf("=") >= 0 && vS.IndexOf("=") < vS.Length - 1)
                {
                    // The tag is everything before the first '='. A token starting with '=' yields
                    // an empty tag that matches no case.
                    string vTag = vS.Substring(0, vS.IndexOf("="));
                    // The value is everything after the first '=', so "a=b=c" gives tag "a" and
                    // value "b=c".
                    string vV1 = vS.Substring(vS.IndexOf("=") + 1, vS.Length - vS.IndexOf("=") - 1);
                    switch (vTag)
                    {
                        case "currency":
                            // The currency token's value is not read: any value yields the "UAH"
                            // label on both rows.
                            lblCurrency.Text = "UAH";
                            lblCurrencyText.Text = lblCurrency.Text;
                            break;
                        case "pragma":
                            if (vV1 == "ReadOnly")
                            {
                                slMoneyText.IsVisible = false;
                                bxLine.IsVisible = false;
                                slLabelMoney.IsVisible = true;
                                pxLine.IsVisible = true;
                            }
                            break;
                    }
                }// Не пустой.
            }// Цикл по данным.
        }
        /***
         * Получить значение из поля ввода.
         * @return - значение.
         **/
        public string GetValue()
        {
            // The entry text goes through StrToMoneyInt, so the result is that integer as a
            // decimal string rather than the displayed formatted text.
            vResult = CommUtilsClass.StrToMoneyInt(entryMoneyText.Text).ToString();
            // Проверка.
            if (vResult == "")
            {
                vResult = "0";
            }
            return vResult;
        }
    }// Ввод денежной суммы.
    /***
     * Ввод строкового значения.
     **/
    public class InputTextView : ContentView
    {
        /// <summary>
        /// Items shown by the contact chooser. OnChooseContact_Callback indexes into this same
        /// collection with the dialog's selected index, so both must refer to the same list.
        /// </summary>
        public ObservableCollection<SprItemClass> contaktItemCollection = new ObservableCollection<SprItemClass>();
        /// <summary>
        /// When non-null, the contact dropdown is active. OnChooseContact returns at once while it
        /// is null.
        /// </summary>
        public LocalContactsClass _addrbook { get; set; }

        public PaymentEntryPage EntryPage = null; // Страница ввода.
        public View ElementNext = null; // Следующий элемент интерфейса ввода - для управления.
        public string ElementName = ""; // Имя поля для платежного сервиса.
        public string ElementPrompt = ""; // Приглашение к вводу.
        public string ElementStyle = ""; // Стилистика.
        /// <summary>
        /// Set by the "contacts" style token. "phone" also makes OnEntryCompleted require a
        /// 10-character value before moving on.
        /// </summary>
        public string ElementContacts = ""; // Вид контактов: относится к данным из адресной книги телефонов "phone", и электронной почты "email".
        // Интерфейс.
        Label lblElementPrompt;
        Entry entryText;
        StackLayout imgDropdown;
        /// <summary>
        /// Must be set through SetStackPopUp before OnChooseContact runs, because that method and
        /// the dialog use it without a null check.
        /// </summary>
        public StackLayout SlPopExt; // Поверхность на которой отрисовывается всплывающее окно. В классе IOS не виден MPopupLayout.
        /// <summary>
        /// OnChooseContact dereferences this without a null check, so it must be provided through
        /// SetStackPopUp first.
        /// </summary>
        public StackLayout SlShadExt; // Поверхность на которой отрисовывается полупрозрачная подложка.

        /// <summary>
        /// Re-entry guard: it is true while OnChooseContact is running, so repeated taps are
        /// ignored.
        /// </summary>
        bool isActive = false;

        /***
         * Конструктор.
         * @return.
         **/
        public InputTextView()
        {
            lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(10, 10, 0, 0), }, "HTS,FB", "CentralPanel_Text", "42");
            // Only Completed is handled here. There is no TextChanged filter, so any text is
            // accepted.
            entryText = DalroNo.CreatorClass.CreatorEntry(new ExtendedEntry() { Text = "", }, "HFE,HTS", "Default", "60", "", null, null, OnEntryCompleted);
            // The dropdown icon starts hidden and only becomes visible for the "phone" contacts
            // style. Tapping it calls OnChooseContact.
            imgDropdown = DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, Margin = (Thickness)0, IsVisible = false,
                Children = {
                    DalroNo.CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 15, 0), Text = "\uf500" },
                    "HE,VFE,HTS,VTC", "CentralPanel_Text", "100", "FA.Light.LabelStyle"),
                },
            }, "OH,HE", null, OnChooseContact);


            StackLayout vStackStandard = new StackLayout // Структура.
            {
                Padding = (Thickness)0,
                Spacing = 0,
                Children = {
                    lblElementPrompt,
                    DalroNo.CreatorClass.CreatorStack(new StackLayout() { Padding = (Thickness)0, Spacing = 0, Margin = new Thickness(10, 10, 0, 0), Children = {
                    entryText, imgDropdown
                }}, "OH"), DalroNo.CreatorClass.CreatorEntryLine(new BoxView() )},
            };
            // КПК: непосредственно интерфейс.
            this.Content = DalroNo.CreatorClass.CreatorStack(vStackStandard, null, "ListInto_Background"); // Стековая панель контейнер.
        }
        /***
          * Установить значение поля.
          * @param vValue - значение.
          * @return.
          **/
        public void SetValue(string vValue)
        {
            // The prompt is also consulted by SetParamValue for the contacts token, so it is set
            // before that call.
            lblElementPrompt.Text = ElementPrompt;
            entryText.Text = vValue;
            // Alignment is reset to Start before the style runs, so an "align" value from an
            // earlier style does not persist when the new style has none.
            entryText.HorizontalTextAlignment = TextAlignment.Start;
            SetParamValue();
        }
        /***
        * Установить параметры значения.
        * @return.
        **/
        public void SetParamValue()
        {
            String[] vT1 = ElementStyle.Split(' ');
            foreach (string vS in vT1)
            {
                if (vS != null && vS != "" && vS.IndexOf("=") >= 0 && vS.IndexOf("=") < vS.Length - 1)
                {
                    string vTag = vS.Substring(0, vS.IndexOf("="));
                    string vV1 = vS.Substring(vS.IndexOf("=") + 1, vS.Length - vS.IndexOf("=") - 1);
                    switch (vTag)
                    {
                        case "minlen":
                            break;
                        case "maxlen":
                            break;
                        // Only "center" and "right" are recognised. Any other value, including
                        // "left", gives Start.
                        case "align":
                            switch (vV1)
                            {
                                case "center":
                                    entryText.HorizontalTextAlignment = TextAlignment.Center;
                                    break;
                                case "right":
                                    entryText.HorizontalTextAlignment = TextAlignment.End;
                                    break;
                                default:
                                    entryText.HorizontalTextAlignment = TextAlignment.Start;
                                    break;
                            }
                            break;
                        // Only the exact value "Num" selects a numeric keyboard. Everything else
                        // selects text.
                        case "pragma":
                            if (vV1 == "Num")
                            {
                                entryText.Keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                entryText.Keyboard = Keyboard.Text;
                            }
                            break;
                        // The keyboard is chosen from the value: if it consists only of digits
                        // according to StrIsDigitsOnly, the keyboard is numeric, otherwise it is
                        // text.
                        case "allowed":
                            if (vV1 != null && vV1 !=  "" && StrUtilsClass.StrIsDigitsOnly(vV1))
                            {
                                entryText.Keyboard = Keyboard.Numeric;
                            }
                            else
                            {
                                entryText.Keyboard = Keyboard.Text;
                            }
                            break;
                        // The feature is enabled only when both the token value and the prompt
                        // text point to the same kind of contact. For example, "contacts=phone"
                        // with a prompt that has no "ТЕЛЕФОН" in it turns the dropdown off.
                        case "contacts": // Подключение выбора из истории контактов:
                            // An empty value or an empty prompt clears any earlier contact state
                            // and hides the dropdown.
                            if (vV1 == null || vV1 == "" || ElementPrompt == null || ElementPrompt == "")
                            {
                                ElementContacts = "";
                                _addrbook = null;
                                imgDropdown.IsVisible = false;
                            }
                            else if (vV1.Contains("phone") && ElementPrompt.ToUpper().Contains("ТЕЛЕФОН"))
                            {
                                // "phone" is checked before "email", so a value containing both
                                // selects phone.
                                ElementContacts = "phone";
                                try
                                {
                                    // A new address book is created on every SetParamValue call
                                    // that takes this branch.
                                    _addrbook = new LocalContactsClass();
                                    // Loading runs in the background and is not awaited, so the
                                    // dropdown becomes visible before loading finishes. Errors
                                    // inside the task are not caught by the surrounding try.
                                    Task.Run
                                    (
                                        async () =>
                                        {
                                            await _addrbook.LoadAll(false);
                                        }
                                    );
                                    // Showing the icon is what lets the user start
                                    // OnChooseContact.
                                    imgDropdown.IsVisible = true;
                                }
                                catch (Exception e)
                                {
                                    _addrbook = null;
                                    imgDropdown.IsVisible = false;
                                }
                            }
                            else
                            {
                                // Email is recognised when the value contains "email" and the
                                // upper-cased prompt contains "EMAIL", "E-MAIL", or "ЛЕКТРОНН"
                                // together with one of "ПОЧТ", "ПОШТ" or "АДРЕС".
                                if (vV1.Contains("email") && 
                                    (ElementPrompt.ToUpper().Contains("EMAIL")
                                    || ElementPrompt.ToUpper().Contains("E-MAIL")
                                    || (ElementPrompt.ToUpper().Contains("ЛЕКТРОНН") && (ElementPrompt.ToUpper().Contains("ПОЧТ")
                                    || ElementPrompt.ToUpper().Contains("ПОШТ") || ElementPrompt.ToUpper().Contains("АДРЕС")))))
                                {
                                    // Email mode only records the kind. The address book stays
                                    // null and the icon stays hidden, so the chooser cannot open
                                    // and OnEntryCompleted adds no length check.
                                    ElementContacts = "email";
                                    try
                                    {
                                        _addrbook = null;
                                        imgDropdown.IsVisible = false;
                                    }
                                    catch (Exception e)
                                    {
                                        _addrbook = null;
                                        imgDropdown.IsVisible = false;
                                    }
                                }
                                else
                                {
                                    // Any other combination clears the contact state, exactly as
                                    // the empty case does.
                                    ElementContacts = "";
                                    _addrbook = null;
                                    imgDropdown.IsVisible = false;
                                }
                            }
                            break;
                    }
                }// Не пустой.
            }// Цикл по данным.
        }
        /***
         * Получить значение из поля ввода.
         * @return - значение.
         **/
        public string GetValue()
        {
            return entryText.Text;
        }

        /***
        * Отработка события "Выбор контакта".
        * @param sender - объект-инициатор.
        * @param e - дополнительная информация.
        * @return.
        **/
        async void OnChooseContact(Object sender, EventArgs e)
        {
            // With no address book, nothing happens. This also covers the phone check in
            // OnEntryCompleted, which then leaves focus where it is.
            if(_addrbook == null)
            {
                return;
            }
            // The flag is set before the first await, so a second tap during the delays returns
            // immediately.
            if(isActive == true) {
                return;
            }
            //disable any additional touches
            isActive = true;
            // Shows the translucent backdrop using the wait-page gradient colour at index 2, then
            // yields for 100 ms before opening the dialog.
            SlShadExt.BackgroundColor = PrgConstants.GetColorGradientHexWaitPage(2);
            SlShadExt.IsVisible = true;
            // The collection is filled only when it is empty, so a non-empty list is reused on
            // later opens.
            await Task.Delay(100);
            // load contacts
            if (contaktItemCollection.Count <= 0)
            {
                LoadContact();
            }
            // The current entry text becomes the dialog's initial filter. If reading it throws,
            // the filter falls back to an empty string.
            string filter = "";
            try
            {
                filter = entryText.Text;
            }
            catch
            {
                filter = "";
            }
            // show contacts
            App.RootPg.showSprItemViewDialog("0", contaktItemCollection, OnChooseContact_Callback,
                LocalesClass.GetMessage("FindAndChooseContact"), filter, null, null, SlPopExt, SlShadExt);

            // hide shadowSlide
            SlShadExt.BackgroundColor = Color.Transparent;
            // The dialog call is not awaited, so the backdrop is hidden and the guard is reset as
            // soon as that call returns. The chosen contact arrives later through
            // OnChooseContact_Callback.
            SlShadExt.IsVisible = false;
            // The short delay before clearing isActive keeps a tap that lands in this window from
            // reopening the dialog.
            await Task.Delay(100);
            //enable touches
            isActive = false;
        }
        /// <summary>
        /// Реакция на нажатие списка контактов. Вызывается из App.RootPq при закрытии списка контактов.
        /// </summary>
        public void OnChooseContact_Callback()
        {
            // The dialog stores the chosen row in DialogModalItemIndex. A negative value means
            // nothing was chosen and leaves the entry unchanged.
            var i = App.RootPg.DialogModalItemIndex;
            if (i >= 0)
            {
                // The index is used directly on contaktItemCollection, so it must be within the
                // list that was passed to the dialog.
                var item = contaktItemCollection[i];
                entryText.Text = item.id;
            }
        }

        /***
         * Отработка события "Окончания ввода значения в поле".
         * @param sender - объект-инициатор.
         * @param e - дополнительная информация.
         * @return.
         **/
        void OnEntryCompleted(Object sender, EventArgs e)
        {
            // In phone mode, completing the input with a value that is not exactly 10 characters
            // opens the chooser instead of moving on. For example, "123456789" opens it, while
            // "1234567890" continues.
            if (ElementContacts == "phone")
            {
                // GetValue returns the raw entry text, so spaces and other characters count
                // towards the length.
                string longV1 = GetValue();
                // The chooser is started without await, and the return keeps focus on this field.
                if (string.IsNullOrEmpty(longV1) || longV1.Length != 10)
                {
                    OnChooseContact(sender, e);
                    return;
                }
            }

            // Unfocusing before activating the next field lets the keyboard close before that
            // field's delayed Focus call.
            if (entryText.IsFocused == true)
            {
                try
                {
                    entryText.Unfocus();
                }
                catch { }
            }
            // The same type-name dispatch as in InputMoneyView: text, integer and money views are
            // activated, a Button triggers EntryPage.DoOnPaymentNext, and other types do nothing.
            if (ElementNext != null) 
            {
                string vType = "";
                try
                {
                    vType = ElementNext.GetType().Name;
                }
                catch (Exception eA)
                {
                    vType = "";
                }
                switch (vType)
                {
                    case "InputTextView":
                        InputTextView vInputTextView = (InputTextView)ElementNext;
                        vInputTextView.DoActivateField();
                        break;
                    case "InputIntegerView":
                        InputIntegerView vInputIntegerView = (InputIntegerView)ElementNext;
                        vInputIntegerView.DoActivateField();
                        break;
                    case "InputMoneyView":
                        InputMoneyView vInputMoneyView = (InputMoneyView)ElementNext;
                        vInputMoneyView.DoActivateField();
                        break;
                    case "Button":
                        if (EntryPage != null)
                        {
                            EntryPage.DoOnPaymentNext();
                        }
                        break;
                }
            }
        }
        /***
        * Установить панель для PopUp.
        * @param slP
        * @param slW
        * @return.
        **/
        public void SetStackPopUp(StackLayout slP, StackLayout slW)
        {
            // The first argument is the surface for the popup and the second is the backdrop.
            // OnChooseContact needs both before it can show the chooser.
            SlPopExt = slP;
            SlShadExt = slW;
        }
        /***
        * Активизировать элемент поля.
        * @return.
        **/
        public async void DoActivateField()
        {
            // The one-second delay and swallowed Focus errors match
            // InputMoneyView.DoActivateField. The method is async void and cannot be awaited.
            await Task.Delay(1000); // Ожидание.
            try
            {
                entryText.Focus();
            }
            catch { }
        }
        /***
        * Обновить ContactCollection
        * @return.
        **/
        public void LoadContact()
        {
        }
    }// Ввод строкового значения.
} // namespace ValsaTo.
