/*
 * Builds a modal dialog view with an icon, a title, a scrollable message and two tappable labels
 * used as buttons, laid over a shadowed background grid. SetLocaleParam fills the texts, resets
 * App.RootPg.DialogModalResult to -1 and stores the callback. SetLocaleMessage fills localized
 * error texts instead and leaves the result and the callback as they were. A tap on the right
 * label sets the result to 0, closes the modal through App.RootPg and then runs the callback. A
 * tap on the left label sets -1 and closes the modal without calling it.
 */
using System;

using Xamarin.Forms;
using DalroNo;

namespace ValsaTo
{
    /// <summary>
    /// Класс информационного запроса
    /// </summary>
    public class RequestInfoView : ContentView
    {
        /// <summary>
        /// May be null; OnPageOkClicked then only records the result and closes the modal.
        /// </summary>
        private DialogCallbackFunc internalFunc;

        /// <summary>
        /// Outer grid with the shadow background; the dialog card sits in its middle cells.
        /// </summary>
        private Grid StGrMain;
        public StackLayout slMain;
        public Label lblT;
        private Label lblText;
        private Label lblUpperText;
        private Label lblButText;
        private Label lblButEscText;

        /// <summary>
        /// Конструктор класса информационного запроса
        /// </summary>
        public RequestInfoView()
        {
            //Полная обертка страницы
            StGrMain = CreatorClass.CreatorGrid(new Grid() { Padding = 0, Margin = 0 }, "Shadow_Background",
                                                        "10*,7*,10*,63*,10*", "5*,45*,45*,5*");

            // Иконка
            lblT = CreatorClass.CreatorLabel(new Label()
            {
                Margin = new Thickness(0, 10, 20, 0)
            }, "HFE,HTE,VTC", "ButtonActiveAction_Background", "80", "FA.Light.LabelStyle", null, "\xf05a");

            //Текст
            lblText = CreatorClass.CreatorLabel(new Label()
            {
                Padding = 0,
                Margin = 0
            }, "HTS", "CentralPanel_Text", "60");

            //Заголовок
            lblUpperText = CreatorClass.CreatorLabel(new Label()
            {
                Padding = 0,
                Margin = 0
            }, "HTS,FB", "CentralPanel_Text", "60");

            // Right-hand label acting as the confirm button through OnPageOkClicked. Its text
            // stays "OK" until one of the SetLocale methods runs.
            lblButText = CreatorClass.CreatorLabel(new Label()
            {
                Margin = new Thickness(0, 0, 20, 20),
                Text = "OK"
            }, "HE,HTE,VTC,FB", "CentralPanel_Text", "68", null, null, null, null, OnPageOkClicked);

            // Left-hand label acting as the cancel button through OnPageCancelClicked. It also
            // starts as "OK", so a caller that wants a separate cancel caption must pass one.
            lblButEscText = CreatorClass.CreatorLabel(new Label()
            {
                Margin = new Thickness(20, 0, 0, 20),
                Text = "OK"
            }, "HS,HTC,VTC,FB", "CentralPanel_Text", "68", null, null, null, null, OnPageCancelClicked);

            //Собственно форма
            slMain = CreatorClass.CreatorStack(
                new StackLayout
                {
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        lblT,
                        CreatorClass.CreatorStack(
                            new StackLayout
                            {
                                Margin = 0,
                                Padding = 0,
                                Spacing = 0,
                                Children =
                                {
                                    new ScrollView
                                    {
                                        // Title and message sit in a ScrollView that fills the
                                        // width, so long text scrolls while the spacer and the
                                        // button row below stay in the card.
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        IsClippedToBounds = true,
                                        Content = CreatorClass.CreatorStack(
                                            new StackLayout
                                            {
                                                Margin = new Thickness(20,0,20,0),
                                                Padding = 0,
                                                Spacing = 0,
                                                Children =
                                                {
                                                    lblUpperText,
                                                    CreatorClass.CreatorStack(new StackLayout{HeightRequest = 20}, "HFE"),
                                                    lblText
                                                }
                                            }, "HFE")
                                    }
                                }
                            }, "HFE"),
                    CreatorClass.CreatorStack(new StackLayout {HeightRequest = 30}, "HFE")
                    ,
                    CreatorClass.CreatorStack(
                        new StackLayout
                        {
                            Children =
                            {
                                lblButEscText,
                                CreatorClass.CreatorStack(
                                    new StackLayout
                                    {
                                        Children =
                                        {
                                            CreatorClass.CreatorLabel(new Label { Text = "*****"},
                                                "HFE,HTC,VTC", "List_Background", "70")
                                        }
                                    }, "HFE") ,
                                lblButText
                            }
                        }, "OH,HFE,VEE")
                    }
                }, "HFE,VC", "List_Background");

            // The card starts at row 1, column 1 and spans rows 1 to 3 and columns 1 to 2. With
            // rows 10,7,10,63,10 that is 7+10+63 = 80 of 100 parts of the height. With columns
            // 5,45,45,5 it is 90 of 100 parts of the width, leaving 5 parts on each side.
            StGrMain.Children.Add(slMain, 1, 1);
            Grid.SetRowSpan(slMain, 3);
            Grid.SetColumnSpan(slMain, 2);
            
            //Собственно страница
            Content = StGrMain;        
        }

        /// <summary>
        /// Установка параметров информационного запроса
        /// </summary>
        /// <param name="vText">Текст запроса</param>
        /// <param name="vUpperText">Верхний текст запроса</param>
        /// <param name="vButtonText">Текст правой кнопки</param>
        /// <param name="vButtonEscText">Текст левой кнопки</param>
        /// <param name="InternalExecFunc">Внутренняя функция вызовова при срабатывании правой кнопки</param>
        public void SetLocaleParam(string vText, string vUpperText, string vButtonText, 
            string vButtonEscText, DialogCallbackFunc InternalExecFunc)
        {
            //Собственно сообщение
            lblText.Text = vText;
            lblUpperText.Text = vUpperText;
            
            //Кнопки
            lblButText.Text = vButtonText;
            lblButEscText.Text = vButtonEscText;

            // -1 marks a dialog with no confirmation. It stays so until the OK label sets 0, which
            // lets code reading DialogModalResult tell a confirm apart from a cancel or no answer.
            App.RootPg.DialogModalResult = -1;//Сбрасываем диалоговый запрос
            // Replaces any earlier callback; it runs on each OK tap.
            internalFunc = InternalExecFunc;
        }

        /// <summary>
        /// Установка сообщения об ошибке
        /// </summary>
        public void SetLocaleMessage()
        {
            //Собственно сообщение
            lblText.Text = LocalesClass.GetMessage("Error Text");
            lblUpperText.Text = LocalesClass.GetMessage("Error Subtitle");

            //Кнопки
            lblButText.Text = LocalesClass.GetMessage("OK");
            // Both labels get the same localized text. The callback and result from an earlier
            // SetLocaleParam are not cleared, so a tap on the right label still runs that
            // callback.
            lblButEscText.Text = LocalesClass.GetMessage("OK");
        }

        /// <summary>
        /// Событие при нажатии на кнопку отмены
        /// </summary>
        /// <param name="sender">Объект</param>
        /// <param name="e">Параметр</param>
        public void OnPageCancelClicked(object sender, EventArgs e)
        {
            // Cancel records -1 and closes the modal but does not call internalFunc.
            App.RootPg.DialogModalResult = -1;//Сбрасываем диалоговый запрос
            
            App.RootPg.clearModalMessage();
        }

        /// <summary>
        /// Событие при нажатии на кнопку ОК
        /// </summary>
        /// <param name="sender">Объект</param>
        /// <param name="e">Параметр</param>
        public void OnPageOkClicked(object sender, EventArgs e)
        {
            // The result is set and clearModalMessage is called before the callback, so the
            // callback sees 0 and runs only after that call returns.
            App.RootPg.DialogModalResult = 0;

            App.RootPg.clearModalMessage();

            if (internalFunc != null)
                internalFunc();
        }
    }
}
