/*
 * Shows a client's message list and, when a message is chosen, that message's HTML body in a web
 * view laid over the list. Loading runs through App.RootPg.showWaitAsync2, which receives work
 * callbacks (DoMessage, DoMessageRead, DoMessageIdLoad) and the completion callback DoMessageOk
 * that updates the count and time labels. Every handler shares the isActive flag and returns early
 * while it is set, so taps, refreshes, back presses and detail loads never overlap. pcurritem and
 * vMessageId carry the chosen message from the tap handlers to the loaders. The popup layer built
 * in SetPopupData sits above everything else and is closed first when the user goes back.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using NordaLia;
using DalroNo;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValsaTo
{
    public class ClientMessagePage : ContentPage
    {
        /// <summary>
        /// Busy flag shared by the handlers. It is set for the length of an operation and checked
        /// on entry, so a second action started in the meantime is dropped rather than queued.
        /// </summary>
        public bool isActive = false;
        public int selectedRec = 0;
        /// <summary>
        /// Message count returned by MessagesLoad in DoMessage and shown in the count label by
        /// DoMessageOk.
        /// </summary>
        public int vCountOper = 0;
        WaitPageView WpView; MessageInfoView InfoMsgView;
        ErrorView ErrView; RequestInfoView RegView; MainMenuView MenuView;
        public StackLayout SlPopExt; public StackLayout SlShadExt;
        /// <summary>
        /// ClientInfoClass.MessagesLoad refills this collection in place. The list view is bound to
        /// this same instance, so the collection is refilled but never replaced.
        /// </summary>
        public ObservableCollection<OperationItemClass> messageItemCollection = new ObservableCollection<OperationItemClass>();
        /// <summary>
        /// The message picked by a tap, a selection or SetNewMessage. MessagenDetails reads its id
        /// and destination, and DoMessage resets it to null before a reload.
        /// </summary>
        public OperationItemClass pcurritem = null;
        /// <summary>
        /// MessagenDetails copies the id here before the wait page starts, because DoMessageRead
        /// and DoMessageIdLoad read this field and not pcurritem.
        /// </summary>
        public string vMessageId = "";
        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;
        StackLayout StackLayoutMessage;
        public Label lblCountPayment;
        ListView lstMessage;
        public StackLayout slTimeExec;
        public Label lblTimeExec;
        StackLayout StackLayoutMessageDetail;
        TransparentWebView Browser;
        StandartMainPageSlPopShadow SlPopupShadowPage;
        StandartMainPageSlPopup SlPopupPage;

        /// <summary>
        /// Row template: a background stack stretched over the whole cell grid, the status label in
        /// column 0 across both rows, and the date placed above the name in column 1.
        /// </summary>
        public class lstMessageCell : ViewCell
        {
            public Grid grView = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "30*,70*",
                                                           "10*,80*,10*", null, null);
            StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
            public Label lbStatusText = CreatorClass.CreatorLabel(new Label(), "VFE,HFE,VTC,HTC", "CentralPanel_Text", "100", "FA.Regular.LabelStyle", "statuscolortext", null, null, null, null);
            public Label lbDatePlat = CreatorClass.CreatorLabel(new Label(), "HSE,VS,HTS,VTS", "CentralPanel_Text", "56", null, "dateplat", null, null, null, null);
            public Label lbNamePlat = CreatorClass.CreatorLabel(new Label(), "VFE,FB,LBT", "CentralPanel_Text", "60", null, "nameplat", null, null, null, null);

            public lstMessageCell()
            {
                // Grid.Children.Add takes the column first and then the row. The background is
                // added first, so the labels added after it draw on top.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 2);
                Grid.SetColumnSpan(slView, 3);
                grView.Children.Add(lbStatusText, 0, 0);
                Grid.SetRowSpan(lbStatusText, 2);
                grView.Children.Add(lbDatePlat, 1, 0);
                grView.Children.Add(lbNamePlat, 1, 1);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }

        public ClientMessagePage()
        {
            // явно определнно, инициализируем нативные элементы (кнопки, надписи...)
            NavigationPage.SetHasNavigationBar(this, false);
            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Seven weighted rows that add up to 100. The navigation panel takes row 0, the count
            // label row 2, and the list rows 3–4 (70+5 = 75% of the height). The hidden detail
            // view takes rows 2–6 (88%), so when shown it covers both the count label and the
            // list.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,5*,70*,5*,3*,5*",
                                                  "*", null, null);
            StackLayoutMessage = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 0,10,0) }, "HFE,VFE", "ListInto_Background", null, null);
            lblCountPayment = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "60", null, null, "SelectMessage", null, null, null);
            // RecycleElement reuses cells while scrolling, so any per-item state, such as the tap
            // gesture's CommandParameter, has to come from bindings.
            lstMessage = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement),"240", "ListInto_Background", true);
            lblTimeExec = CreatorClass.CreatorLabel(new Label(), "HCE,HTC,VTC,FB", "NavigatePanel_Text", "36", null, null, "OperationHeader", null, null, null);
            // для отключения лимита на 1000 пикселей при записи в свойстве WidthRequest
            Browser = new TransparentWebView { HeightRequest = 1000, WidthRequest = 1000 };
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            // задаём верстку всей страницы
            var sl1 = new StackLayout();
            sl1.Children.Add(StSlEmptyHaeder);
            sl1.Children.Add(StGrMain);
            Content = CreatorClass.CreatorStack(sl1, "HFE,VFE", "ListInto_Background", null, null);
            // !!! Заполнение элементов тут не желательно
            StSlNavigatePanel = new StandartNavigateTopPanel(
                                            LocalesClass.GetMessage("MessageClient"),
                                            new EventHandler(OnButRetClicked),
                                            null,
                                            new EventHandler(OnButRetMainMenuClicked),
                                            null, null,
                                            new EventHandler(OnContactCenterClicked));


            // инициируем каждую строчку заголова нашего списка обращениий
            lstMessage.ItemTemplate = new DataTemplate(() =>
            {
                var viewCell = new lstMessageCell();
                TapGestureRecognizer Translate1Tap = new TapGestureRecognizer();
                Translate1Tap.NumberOfTapsRequired = 1;
                Translate1Tap.Tapped += OnButMessageSelectedClicked;
                // The tap carries the item's _currnumber, and OnButMessageSelectedClicked uses it
                // as an index into messageItemCollection. That value must therefore match the
                // item's position in the collection.
                Translate1Tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, "_currnumber");
                viewCell.grView.GestureRecognizers.Add(Translate1Tap);
                return viewCell;
            });

            // событие при щелчке по обращению
            lstMessage.ItemTapped += Handle_ItemTapped;
            // событие при selected для обращения (не работает при щелчке)
            lstMessage.ItemSelected += Handle_ItemSelected;
            // событие Refresh ListView
            lstMessage.Refreshing += OnListMessageRefresh;

            // добавляем список обращениий
            StackLayoutMessage.Children.Add(lstMessage);

            // начинаем составлять верстку нашего окна

            // деталии обращениий !!! но скрытые
            StackLayoutMessageDetail = CreatorClass.CreatorStack(new StackLayout() { Padding = new Thickness(10, 10, 10, 10), IsVisible = false }, "HFE,VFE", "ListInto_Background", null, null);
            
            StackLayoutMessageDetail.Children.Add(new StandartScrollView() { Content = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0), Children = { CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0), Children = { Browser } }, "VS", null, null, null) } }, "VFE", "ListInto_Background", null, null) });

            // информация о времени исполнении данных
            slTimeExec = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0, Padding = new Thickness(0, 0, 0, 0), Margin = new Thickness(0, 0, 0, 0), IsVisible = false, Children = { CreatorClass.CreatorEntryLine(new BoxView(), "Shadow_Navigate_1", 1, null, false), lblTimeExec } }, "HFE,VS", "NavigatePanel_Background", null, null);

            // непосредственно формируем верстку всей страницы
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(lblCountPayment, 0, 2);
            StGrMain.Children.Add(StackLayoutMessage, 0, 3);
            Grid.SetRowSpan(StackLayoutMessage, 2);
            StGrMain.Children.Add(StackLayoutMessageDetail, 0, 2);
            Grid.SetRowSpan(StackLayoutMessageDetail, 5);
            // The shadow and popup layers are added last and span all seven rows, so they draw
            // over the navigation panel, the list and the detail view.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // после полного построения верстки очистим наш источник данных
            messageItemCollection.Clear();
            // !!! связываем источник данных с списком контроллов в динамическом состоянии, при прокрутке и т.п.
            lstMessage.ItemsSource = messageItemCollection;
            pcurritem = null;

            // текущее представление становится контроллом модального окна
            // для этого контролла доступны все контроллы основной страницы через OnBackButtonPressed
            SetPopupData();
        }

        /// <summary>
        /// Builds the five popup views into the popup layer and exposes the popup and shadow stacks
        /// through SlPopExt and SlShadExt. The handlers below pass these same two stacks to the
        /// App.RootPg helpers.
        /// </summary>
        public void SetPopupData()
        {
            WpView = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();

            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        public void SetNewMessage()
        {
            // Opens the first message whose status is not "100" and then stops; if no message
            // qualifies, nothing happens. Example: for statuses "100","100","5" the third item
            // becomes pcurritem. MessagenDetails returns at once while isActive is set.
            for (int i = 0; i < messageItemCollection.Count; i++)
            {
                if ((messageItemCollection[i].status != "100") && (messageItemCollection[i].status != "100"))
                {
                    pcurritem = ((OperationItemClass)messageItemCollection[i]);
                    MessagenDetails();
                    return;
                }
            }
        }

        /// <summary>
        /// Back works in layers. An open popup is closed first, then an open detail view, and the
        /// page is removed from navigation only when neither is showing.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            // при необходимости скроем модальное окно
            if (SlPopupPage.IsVisible)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
                return;
            }
            else
            {
                if (StackLayoutMessageDetail.IsVisible)
                {
                    OnButCloseMessageClicked(sender, e);
                    return;
                }
            }
            // The flag is left set after RemovePage, so later events raised on the removed page do
            // nothing.
            isActive = true; Navigation.RemovePage(this);
        }

        /// <summary>
        /// Opens the main-menu popup through App.RootPg while holding the busy flag.
        /// </summary>
        public void OnButRetMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;

        }

        /// <summary>
        /// Returning true consumes the hardware back press. The real work is posted to the main
        /// thread and follows the same layered rules as the on-screen back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(() => { OnButRetClicked(null, null); });
            return true;
        }

        /// <summary>
        /// Hiding the detail view also drops the web view's HTML source and forces a garbage
        /// collection, which releases the loaded message body.
        /// </summary>
        public void OnButCloseMessageClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            StackLayoutMessageDetail.IsVisible = false;
            Browser.Source = null;
            GC.Collect();
        }

        private void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // выбор обрабатывается жестом ячейки, здесь только снимаем выделение
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Handle_ItemTapped sets SelectedItem to null, which raises this event again with a null
        /// item; the first check ignores it.
        /// </summary>
        private void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null || isActive)
                return;
            pcurritem = (OperationItemClass)((ListView)sender).SelectedItem;
            MessagenDetails();
        }

        public void OnButMessageSelectedClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            int l_index;
            // The index is read from the first gesture recognizer on the tapped grid, which is the
            // one added in the item template. If the value does not parse as an integer, the flag
            // is cleared and nothing else happens.
            if (!Int32.TryParse(((TapGestureRecognizer)((Grid)sender).GestureRecognizers[0]).CommandParameter.ToString(), out l_index))
            {
                isActive = false;
                return;
            }
            pcurritem = (OperationItemClass)messageItemCollection[l_index];
            // The flag is cleared before the call because MessagenDetails returns immediately
            // while isActive is set; that method then sets the flag itself for the load.
            isActive = false;
            MessagenDetails();
        }

        /// <summary>
        /// Pull-to-refresh reloads the messages behind the wait page. A refresh started while the
        /// page is busy is cancelled at once by switching the spinner off. Exceptions from the load
        /// are swallowed, and in either case the list is reattached and the flag cleared.
        /// </summary>
        public async void OnListMessageRefresh(object sender, System.EventArgs e)
        {
            if (isActive)
            {
                lstMessage.IsRefreshing = false;
                return;
            }
            isActive = true;
            // The list is detached while DoMessage refills the shared collection, so the ListView
            // does not react to each item change mid-load; it is attached again once the load ends.
            lstMessage.ItemsSource = null;
            try
            {
                await App.RootPg.showWaitAsync2(() => DoMessage(), () => DoMessageOk(), null, SlPopupPage, SlPopupShadowPage);
            }
            catch { }
            lstMessage.ItemsSource = messageItemCollection;
            isActive = false;
            lstMessage.IsRefreshing = false;

            await App.RootPg.ReturnToLoginPageIfSessionEnded();
            // The busy flag is released now, so an unread message found by the reload can open.
            if (App.RootPg.isFoundMessages())
                SetNewMessage();
        }

        /// <summary>
        /// Opens the contact center. Any exception is swallowed, so the busy flag is always
        /// released.
        /// </summary>
        public void OnContactCenterClicked(object sender, EventArgs e)
        {
            if (isActive)
                return;
            isActive = true;
            try {
              CommUtilsClass.ShowContactCenter(this);
            } catch { }
            isActive = false;
        }

        /// <summary>
        /// Marks the chosen message as read and then loads its body into the web view, both behind
        /// the wait page. DoMessageIdLoad is passed in both callback slots that follow the read
        /// step. The detail view is shown only when the item's destination is "0"; otherwise the
        /// body loads but stays hidden. Exceptions are swallowed.
        /// </summary>
        public async void MessagenDetails() {
            if (isActive)
                return;
            isActive = true;
            try
            {
                vMessageId = pcurritem.id;
                await App.RootPg.showWaitAsync2(() => DoMessageRead(), () => DoMessageIdLoad(), () => DoMessageIdLoad(), SlPopupPage, SlPopupShadowPage);
                await App.RootPg.ReturnToLoginPageIfSessionEnded();

                if ((pcurritem.destination == "0"))
                {
                    StackLayoutMessageDetail.IsVisible = true;
                }
            }
            catch { }
            // When IsWaitAfterPush is set, the busy flag stays held through the
            // ConfigClass.waitAfterPush delay, so taps that arrive during that pause are ignored.
            if (App.RootPg.IsWaitAfterPush)
                await System.Threading.Tasks.Task.Delay(ConfigClass.waitAfterPush);
            isActive = false;
        }

        /// <summary>
        /// Refresh work step. It refills messageItemCollection and the count through MessagesLoad
        /// and records the result string with App.RootPg. When the result is not "OK", it passes
        /// the error text plus its suffix to the wait page.
        /// </summary>
        public void DoMessage()
        {
            pcurritem = null;
            var vResult = "";
            var vError = "";
            var vErrSufix = "";
            vCountOper = 0;
            ClientInfoClass.MessagesLoad(messageItemCollection, out vResult,
                                        out vError, out vErrSufix, out vCountOper);
            App.RootPg.SetRequestResult(vResult);
            if (vResult != "OK")
                App.RootPg.SetWaitPageError(vError + vErrSufix);
        }

        /// <summary>
        /// Refresh completion step. When run from the refresh handler, the SetNewMessage call finds
        /// isActive still set, so any message it picks does not open here.
        /// </summary>
        public void DoMessageOk()
        {
            if (App.RootPg.isFoundMessages())
                SetNewMessage();
            // Example: with vCountOper = 3 the label shows the localized SelectMessage text
            // followed by " (3)".
            lblCountPayment.Text = LocalesClass.GetMessage("SelectMessage") + " (" + vCountOper.ToString() + ")";
            // The format gives hours:minutes, then day.month.year; the dots are quoted so they
            // stay literal.
            lblTimeExec.Text = LocalesClass.GetMessage("TimeExecData") + " " + DateTime.Now.ToString("HH:mm dd'.'MM'.'yyyy");
            lblTimeExec.IsVisible = true;
            // Clearing and then resetting ItemsSource makes the list rebuild its rows from the
            // refilled collection.
            lstMessage.ItemsSource = null;
            lstMessage.ItemsSource = messageItemCollection;
        }

        /// <summary>
        /// Passes vMessageId to MessageReadSet. The result and error outputs are not checked, so
        /// the body load runs whatever they hold.
        /// </summary>
        public void DoMessageRead()
        {
            var vResult = "";
            var vError = "";
            var vErrSufix = "";
            ClientInfoClass.MessageReadSet(vMessageId, out vResult, out vError, out vErrSufix);
        }

        /// <summary>
        /// Fetches the body for vMessageId and wraps it in a body element that uses the
        /// CentralPanel_Text colour. The font size depends on the platform: 400% on iOS and 130%
        /// elsewhere. The result outputs are not checked.
        /// </summary>
        public void DoMessageIdLoad()
        {
            var vResult = "";
            var vError = "";
            var vErrSufix = "";
            var vMessage = "";
            ClientInfoClass.MessageIdLoad(vMessageId, out vResult, out vError, out vErrSufix, out vMessage);
            var html = new HtmlWebViewSource();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // ухудшение качества картинок многократное, но хоть размер шрифта увеличился 
                html.Html =  "<body style='font-size:400%;color:"+PrgConstants.GetMessageSelect("CentralPanel_Text")+";'>" + vMessage + "</body>";
            }
            else
            {
                html.Html = "<body style='font-size:130%;color:"+PrgConstants.GetMessageSelect("CentralPanel_Text") +";'>" + vMessage + "</body>";
            }

            // Assigning the source loads the HTML into the web view; OnButCloseMessageClicked
            // clears it again.
            Browser.Source = html;
        }

    }
}
