/*
 * Shows a modal message dialog with an icon, a bold subtitle, scrollable body text and a tappable
 * confirmation label, laid over a shaded grid. Callers set the texts and an optional callback
 * through SetLocaleParam, or load localized defaults with SetLocaleMessage. Tapping the
 * confirmation label closes the modal through the root page and then runs the stored callback.
 */
namespace ValsaTo
{
    using Xamarin.Forms;

    public class MessageInfoView : ContentView
    {
        /// <summary>
        /// Re-entrancy flag for OnPageClicked; it is true only while a click is being handled, so
        /// repeated taps in that time are ignored.
        /// </summary>
        public bool isActive;
        /// <summary>
        /// Callback run after the dialog is closed; it may be null, and then a click only closes
        /// the dialog.
        /// </summary>
        DialogCallbackFunc internalFunc;

        Grid StGrMain;
        StackLayout slMain;
        public Label lblT;
        Label lblText;
        Label lblUpperText;
        /// <summary>
        /// Confirmation label, which is the tap target wired to OnPageClicked in the constructor.
        /// </summary>
        public Label lblButText;

        public MessageInfoView()
        {
            StGrMain = DalroNo.CreatorClass.CreatorGrid(new Grid { Padding = 0, Margin = 0 }, "Shadow_Background",
                                                                "10*,7*,10*,63*,10*", "5*,45*,45*,5*", null, null, false);
            // Блок с иконкой
            lblT = DalroNo.CreatorClass.CreatorLabel
                    (new Label { Margin = new Thickness(0, 10, 20, 0) }, "HFE,HTE,VTC", "ButtonActiveAction_Background", "80", "FA.Light.LabelStyle",
                                null, "\uf05a");

            // Блок с основным сообщением
            lblText = DalroNo.CreatorClass.CreatorLabel
                    (new Label { Padding = 0, Margin = 0 }, "HTS", "CentralPanel_Text", "60", null, null, "Error Text");

            // Блок с надписью, которую нужно подтвердить// отменить
            lblUpperText = DalroNo.CreatorClass.CreatorLabel
                    (new Label { Padding = 0, Margin = 0 }, "HTS,FB", "CentralPanel_Text", "60", null, null, "Error Subtitle");

            // Блок с "подтверждением" - сообщением
            lblButText = DalroNo.CreatorClass.CreatorLabel
                    (new Label { Margin = new Thickness(0, 0, 20, 20), Text="OK" }, "HEE,HTE,VTC,FB", "CentralPanel_Text", "68", null,
                                null, null, null, OnPageClicked);
            // Модальное меню 
            slMain = DalroNo.CreatorClass.CreatorStack(new StackLayout
            {
                Children = { lblT,
                            DalroNo.CreatorClass.CreatorStack(new StackLayout { Spacing = 0, Padding = 0, Margin = 0,
                                Children = { new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, IsClippedToBounds = true,
                                                    Content = DalroNo.CreatorClass.CreatorStack(new StackLayout { Margin = new Thickness(20, 0, 20, 0), Spacing = 0, Padding = 0,
                                                                Children = { lblUpperText,
                                                                            DalroNo.CreatorClass.CreatorStack(new StackLayout{HeightRequest = 20}, "HFE", null, null, null),
                                                                                lblText
                                                                }}, "HFE", null, null, null)
                                             }
                                }}, "HFE", null, null, null),
                            DalroNo.CreatorClass.CreatorStack( new StackLayout{HeightRequest = 30}, "HFE", null, null, null),
                            DalroNo.CreatorClass.CreatorStack(new StackLayout {
                                       Children = {
                                                    lblButText
                                            }}, "OH,HFE,VEE", null, null, null)
                        },
                Spacing = 0, Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(0, 0, 0, 0)
            }, "HFE,VC", "List_Background", null, null);

            // Добавляем
            StGrMain.Children.Add(slMain, 1, 1);
            // The panel starts at column 1, row 1 and spans 2 columns and 3 rows, leaving the
            // outer grid cells as the shaded border.
            Grid.SetRowSpan(slMain, 3);
            Grid.SetColumnSpan(slMain, 2);
            Content = StGrMain;

               
        }

        /// <summary>
        /// Replaces all three texts and the callback at once; passing null for InternalExecFunc
        /// leaves the dialog with no action beyond closing.
        /// </summary>
        public void SetLocaleParam(string vText, string vUpperText, string vButtonText, DialogCallbackFunc InternalExecFunc)
        {
            lblText.Text = vText;
            lblUpperText.Text = vUpperText;
            lblButText.Text = vButtonText;
            internalFunc = InternalExecFunc;
        }

        /// <summary>
        /// Sets only the texts from locale keys; the callback set by an earlier SetLocaleParam call
        /// stays in place.
        /// </summary>
        public void SetLocaleMessage()
        {
            lblText.Text = DalroNo.LocalesClass.GetMessage("Error Text");
            lblUpperText.Text = DalroNo.LocalesClass.GetMessage("Error Subtitle");
            lblButText.Text = DalroNo.LocalesClass.GetMessage("OK");
        }
        public void OnPageClicked(object sender, System.EventArgs e)
        {
            // A second tap while the first is still being handled returns here and does not close
            // or call anything again.
            if (isActive) return;
            isActive = true;
            // The modal is cleared before the callback runs, so the callback sees the dialog
            // already closed.
            App.RootPg.clearModalMessage();
            if (internalFunc != null) internalFunc();
            // Reached only if the callback returns normally; if it throws, isActive stays true and
            // later taps are ignored.
            isActive = false;
        }

    }
}
