/*
 * Groups several per-subscriber payment rows under one prompt. SetValue splits an input string
 * into six-field groups and builds one InputMoneyFamilyAFDSubView per group. ElementPrompt must be
 * set before SetValue, because SetValue copies it into the prompt label. After input, GetValue
 * fills vOutData with the summed amount and the combined per-row output, while returning the
 * original input unchanged.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaTo
{
    //контейнер умовно һдиного елемента вводу мультивалютної AF суми
    public class InputMoneyFamilyAFDMainView : ContentView
    {

        public string ElementName = "";
        public string ElementPrompt = "";
        public string ElementStyle = "";

        /// <summary>
        /// Raw string passed to SetValue, which GetValue returns as is.
        /// </summary>
        private string vInputValue = "";
        /// <summary>
        /// Filled by GetValue: index 0 is the total in integer hundredths as a string, and index 1
        /// is the GetValuePFD string.
        /// </summary>
        public string[] vOutData = null;
        //стан об'єкту
        public ObservableCollection<InputMoneyFamilyAFDSubView> itemCollection = new ObservableCollection<InputMoneyFamilyAFDSubView>();

        private Label lblElementPrompt = DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0) }, "HTS,FB", 
            "CentralPanel_Text", "42");

        /// <summary>
        /// Separator line, shown only when more than one row exists.
        /// </summary>
        BoxView bvLine1 = new BoxView()
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            IsVisible = false,
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
        };
        private StackLayout slMainContainer = DalroNo.CreatorClass.CreatorStack(
            new StackLayout
            {
                Spacing = 10, Padding = new Thickness(10,0,10,0)
            },
            null, "ListInto_Background");
        BoxView bvLine2 = new BoxView()
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = 1,
            IsVisible = false,
            BackgroundColor = Color.FromHex(DalroNo.PrgConstants.GetMessageSelect("InputLine_Color"))
        };

        public InputMoneyFamilyAFDMainView()
        {
            //заготовка
            Content = DalroNo.CreatorClass.CreatorStack(
                new StackLayout { Spacing=0, Padding = 0,
                    Children = {
                        lblElementPrompt,
                        bvLine1,
                        DalroNo.CreatorClass.CreatorLabel(new Label { Margin = new Thickness(10, 0, 0, 0), HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20") }, "HTS",
                            "CentralPanel_Text", "15"),
                        slMainContainer,
                        DalroNo.CreatorClass.CreatorLabel(new Label { HeightRequest = DalroNo.PrgConstants.GetRealHeightLayoutSize("20") }, "HTS",
                            "CentralPanel_Text", "15"),
                        bvLine2
                    } },
                null, "ListInto_Background");
        }

        //методи
        public bool HasValidationError()
        {
            // The container is valid only if every row is; an empty container reports no error.
            for (int iI = 0; iI < itemCollection.Count; iI++)
            {
                if (itemCollection[iI].HasValidationError)
                {
                    return true;
                }
            }
            return false;
        }


        //код контейнера, далі набори з 6 елементів по кожній послузі
        public void SetValue(string vValue)
        {
            // Each call rebuilds all rows from scratch.
            vInputValue = vValue;
            slMainContainer.Children.Clear();
            itemCollection.Clear();

            // Uses whatever ElementPrompt holds at this moment.
            lblElementPrompt.Text = ElementPrompt;

            if (vValue != null && vValue != null && vValue.IndexOf(";") > 0)
            {
                //вилучаємо код контейнера
                try
                {
                    int i1 = int.Parse(vValue.Substring(0, vValue.IndexOf(";")));
                }
                catch { };
                // Drops the leading container code and its ';'.
                vValue = vValue.Substring(vValue.IndexOf(";") + 1);

                //ищем нужную группу и строим в нужном порядке

                string[] arr = vValue.Split(';');

                string sValue = "";
                int iM = 0;
                // A ';' is added after each of the first five fields, and the sixth field closes
                // the group. So "5;1;Gas;10000;0;0;1" yields one row from "1;Gas;10000;0;0;1".
                // Fields left over after the last full group are ignored.
                foreach (string iS in arr)
                {
                    sValue += iS;
                    iM++;

                    if (iM < 6)
                    {
                        sValue += ";";
                    }
                    else
                    {
                        //набор данных окончательно сформирован - можем показывать
                        InputMoneyFamilyAFDSubView newCounter = new InputMoneyFamilyAFDSubView();
                        itemCollection.Add(newCounter);

                        newCounter.SetValue(sValue);
                        slMainContainer.Children.Add(newCounter);

                        sValue = "";
                        iM = 0;
                    }
                }

                // Both lines share one visibility so the block is framed only for two or more
                // rows.
                bvLine1.IsVisible = (itemCollection.Count > 1);
                bvLine2.IsVisible = bvLine1.IsVisible;
            }
        }

        //витягнутий після закінчення вводу стан об єкту
        public string GetValue()
        {
            // Calling GetValue is what refreshes vOutData; reading it before the first call gives
            // null.
            vOutData = null;
            vOutData = new string[2];
            vOutData[0] = GetValueTotal(); //суммарная сумма по объекту общая
            vOutData[1] = GetValuePFD(); //строка ПФД

            return vInputValue;
        }

        public string GetValueTotal()
        {
            // Sums each row's amount in hundredths, so rows of 65.00 and 30.00 give "9500".
            long sInt = 0;
            for (int iI = 0; iI < itemCollection.Count; iI++)
            {
                sInt += itemCollection[iI].GetValueTotal();
            }

            return sInt.ToString();
        }


        //вывод ПФД по объекту во внешнюю функцию или ""
        public string GetValuePFD()
        {
            string sResult = "";

            string sData = "";
            int iContCount = 0;
            for (int iI = 0; iI < itemCollection.Count; iI++)
            {
                // Rows with no positive amount return "" and are skipped. The others are joined
                // with ';' and prefixed by their count, so two rows where one is empty give
                // "1;id;billed;debt;rest". With no filled rows, the result is empty.
                sData = itemCollection[iI].GetValuePFD();
                if (sData != "")
                {
                    iContCount++;
                    if (sResult != "")
                    {
                        sResult += ";";
                    }
                    sResult += sData;
                }
            }

            if (iContCount > 0)
            {
                sResult = iContCount.ToString() + ";" + sResult;
            }

            return sResult;
        }

    }
}
