/*
 * Shows a titled list of counter sub-views built from one semicolon-separated string and rebuilds
 * that string from them. SetValue drops the leading count, cuts the remaining fields into groups
 * of six and hands each group to a new InputCounterFamilySubView. Each sub-view is kept both in
 * counterItemCollection and on screen in slMainCounter. GetValue and HasValidationError walk the
 * same collection, so they reflect whatever the last SetValue built.
 */
using System;
using DalroNo;
using Xamarin.Forms;
using Cards;
using System.Collections.ObjectModel;

namespace ValsaTo
{
    // Вывод на экран группы делителей счетчика
    public class InputCounterFamilyMainView : ContentView
    {
        // Имя элемента управления ввода данных
        public string ElementName;

        // Заголовочная строка элемента управления ввода данных
        public string ElementPrompt;

        // Полный набор параметров, которые "включены"в поле Блобе как поля параметров через пробел, представление 
        // Символьной строки с параметрами для запроса (например:  "max=1 min=3 field=GetData_222 height=400 width=100 ... ")
        public string ElementStyle;

        // Параметр pragma
        string vPragma = "";

        // Делители 
        public ObservableCollection<InputCounterFamilySubView> counterItemCollection = new ObservableCollection<InputCounterFamilySubView>();

        // Элементы грида для наглядности
        Label lblElementPrompt;     // Элемент с заголовком, Debug
        /// <summary>
        /// Hidden label that receives each GetValue result, so the last output is kept on the view.
        /// </summary>
        Label lblGet;               // Элемент с значением для видно в Debug
        StackLayout slMainCounter;  // Элемент со всеми InputCounterFamilySubView

        // Конструктор
        public InputCounterFamilyMainView()
        {
            // Инициализация данных по умолчанию
            ElementName = "";
            ElementPrompt = "";
            ElementStyle = "";

            // Элемент описания (заголовочная строка) 
            lblElementPrompt = CreatorClass.CreatorLabel(
                new Label()
                {
                    Margin = new Thickness(10, 0, 0, 0)
                },
                "HTS,FB",
                "CentralPanel_Text", "42",
                null, null, null, null, null, null);

            lblGet = new Label()
            {
                IsVisible = false,
            };

            // Панель со счетчиками
            slMainCounter = CreatorClass.CreatorStack(
            new StackLayout()
            {
                Padding = 0,
                Spacing = 10
            },
                null, null, null, null);

            // Собираем весь главный блок в целое
            Content = CreatorClass.CreatorStack(
                new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblElementPrompt,
                        new BoxView()
                        {
                            VerticalOptions = LayoutOptions.End,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 1,
                            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("InputLine_Color")),
                        },
                        CreatorClass.CreatorLabel(
                            new Label()
                            {
                                HeightRequest = PrgConstants.GetRealHeightLayoutSize("10"),
                            },
                            "HS", "CentralPanel_Text", "10",
                            null, null, null, null, null, null),
                        slMainCounter,
                        lblGet,
                    }
                },
                null,
                null, null, null);
        }

        // Проверка наличия ошибки валидации
        public bool HasValidationError()
        {
            // Returns true as soon as any sub-view reports an error; an empty collection gives
            // false.
            for (int x = 0; x < counterItemCollection.Count; x++)
            {
                if (counterItemCollection[x].HasValidationError)
                {
                    return true;
                }
            }

            return false;
        }

        // Установка значения
        public void SetValue(string vValue)
        {
            // The visual list and the collection are both cleared first so the two stay in step. A
            // null or empty value, a value without ';', or one starting with ';' leaves the view
            // empty.
            slMainCounter.Children.Clear();
            counterItemCollection.Clear();

            // Параметры 
            lblElementPrompt.Text = ElementPrompt;
            SetParamValue();

            if (vValue != null && vValue != "" && vValue.IndexOf(";") > 0)
            {
                // The leading count is parsed and discarded, and a parse failure is swallowed, so
                // the number of groups comes only from the fields that follow.
                try { int.Parse(vValue.Substring(0, vValue.IndexOf(";"))); }
                catch { }
                vValue = vValue.Substring(vValue.IndexOf(";") + 1, vValue.Length - vValue.IndexOf(";") - 1);

                string[] vCounterList = vValue.Split(';');

                string vTmpCounterValue = "";
                int ia = 0;

                // Fields are buffered, each with a trailing ';', and flushed after every sixth
                // one. For "2;a;b;c;d;e;f;g;h;i;j;k;l", the sub-views get "a;b;c;d;e;f;" and
                // "g;h;i;j;k;l;". Fewer than six leftover fields are dropped.
                for (int ib = 0; ib < vCounterList.Length; ib++)
                {
                    vTmpCounterValue = vTmpCounterValue + vCounterList[ib] + ";";
                    ia++;
                    if (ia > 5)
                    {
                        InputCounterFamilySubView iCFSubViewForElement = new InputCounterFamilySubView();
                        {
                            // Each sub-view gets the prompt text that was just set from
                            // ElementPrompt.
                            iCFSubViewForElement.ElementPrompt = lblElementPrompt.Text;
                        }
                        counterItemCollection.Add(iCFSubViewForElement);

                        iCFSubViewForElement.SetValue(vTmpCounterValue);
                        slMainCounter.Children.Add(iCFSubViewForElement);


                        vTmpCounterValue = "";
                        ia = 0;
                    }
                }
            }
        }

        // Установка параметров элемента с параметрами из переменной  ElementStyle
        public void SetParamValue()
        {
            foreach (string lcstr in ElementStyle.Split(' '))
            {
                if (lcstr != null && lcstr != "" && lcstr.IndexOf("=") >= 0 && lcstr.IndexOf("=") < lcstr.Length - 1)
                {
                    string ElementStylePar = lcstr.Substring(0, lcstr.IndexOf("="));
                    string ElementStyleVal = lcstr.Substring(lcstr.IndexOf("=") + 1, lcstr.Length - lcstr.IndexOf("=") - 1);
                    if (ElementStylePar == "pragma") vPragma = ElementStyleVal;
                }
            }
        }

        // Получение результата
        public string GetValue()
        {
            // Joins each sub-view's value with ';' and prefixes the count. Sub-views returning "A"
            // and "B" give "2;A;B", and no sub-views give an empty string.
            string outValue = "";
            for (int ia = 0; ia < counterItemCollection.Count; ia++)
            {
                if (outValue != "")
                {
                    outValue += ";";
                }
                outValue += counterItemCollection[ia].GetValue();
            }
            if (counterItemCollection.Count > 0)
            {
                outValue = "" + counterItemCollection.Count + ";" + outValue;
            }
            lblGet.Text = outValue;

            return outValue;
        }

    }
}
