/*
 * Shows a form for renaming a deposit and sends the new name. The constructor builds a three-row
 * grid holding the navigation bar, a gap and the form, then stacks three popup layers over the
 * whole grid, and SetPopupData fills those layers with wait, message, error, request and menu
 * views. SetDepositData must run before the rename button is used, because execRenameDeposit reads
 * pcurritem.id. On submit the entered text is stripped of line breaks and
 * App.RootPg.showWaitAsync2 is given execRenameDeposit as the work and execRenameDepositOk, which
 * removes the page. The isActive flag keeps button handlers from overlapping.
 */
using System;
using DalroNo;
using Xamarin.Essentials;
using System.Threading.Tasks;

using Xamarin.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValsaTo
{
    public class DepositRenamePage : ContentPage
    {

        /// <summary>
        /// Set while a handler runs; each handler returns at once if it is already set, so repeated
        /// taps during a rename or close do nothing.
        /// </summary>
        public bool isActive;
        public int selectedRec;
        public int IsStarted;
        WaitPageView WpView;
        WaitPageView WpViewAfter;
        MessageInfoView InfoMsgView;
        ErrorView ErrView;
        RequestInfoView RegView;
        MainMenuView MenuView;

        public StackLayout SlPopExt, SlShadExt;

        /// <summary>
        /// Filled by SetDepositData; its id is the deposit sent to the rename call.
        /// </summary>
        public DepositItemClass pcurritem;
        /// <summary>
        /// Holds the cleaned name between the click handler and execRenameDeposit, which takes no
        /// parameters and reads this field instead.
        /// </summary>
        public string vNewDepositName;

        public StandartMainEmptyHeader StSlEmptyHaeder;
        public StandartNavigateTopPanel StSlNavigatePanel;
        public Grid StGrMain;

        StackLayout StackLayoutDepositRename;
        Entry entNameDeposit;

        StandartButtonBottomNext stBottomPanel;

        StandartMainPageSlPopWait SlPopupWaitPage;
        StandartMainPageSlPopShadow SlPopupShadowPage;
        StandartMainPageSlPopup SlPopupPage;

        public DepositRenamePage()
        {
            NavigationPage.SetHasNavigationBar(this, false);


            StSlEmptyHaeder = new StandartMainEmptyHeader();
            // Rows weighted 10:2:78, so on an 800-unit grid the navigation bar gets 80, an empty
            // row 20 and the form 624; the form goes in row 2 and row 1 stays blank.
            StGrMain = CreatorClass.CreatorGrid(new Grid(), "AllSpace_Background", "10*,2*,78*");
            SlPopupWaitPage = new StandartMainPageSlPopWait();
            SlPopupShadowPage = new StandartMainPageSlPopShadow();
            SlPopupPage = new StandartMainPageSlPopup();

            var _stSlMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                Children = {
                    StSlEmptyHaeder,
                    StGrMain,
                }
            };

            this.Content = _stSlMain;

            //- верхнее меню навигации
            StSlNavigatePanel = new StandartNavigateTopPanel(
                DalroNo.LocalesClass.GetMessage("*HdrRenameCard"),
                OnButRetClicked,
                null,
                null,
                "false");
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);

            //- наименование депозита
            entNameDeposit = CreatorClass.CreatorEntry(new NordaLia.ExtendedEntry
            {
                Text = "",
                Margin = 0,
            }, "HFE,VS,HTS", entKeyboard: "Default", entFont: "70", entPh: "DepositName");

            //panel button - отмена, выполнить
            stBottomPanel = new StandartButtonBottomNext(
                "cancel",
                "CANCELUpperStart",
                OnButRetClicked,
                "exec",
                "sayYes",
                OnButStartRenameClicked);
            stBottomPanel.setStylePanel("finish");
            StackLayoutDepositRename = CreatorClass.CreatorStack(new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Spacing = 0,
                Children = {
                    CreatorClass.CreatorStack(new StackLayout
                        {
                            Margin=new Thickness(10,0,10,0),
                            Children = {
                                CreatorClass.CreatorLabel(new Label(),"HFE,HTC,VTC,FB", "CentralPanel_Text", "50", null, null, "BtnRename"),
                                CreatorClass.CreatorStack(new StackLayout
                                {
                                    HeightRequest = 10,
                                }, lbLayout: "HFE"),
                                CreatorClass.CreatorLabel(new Label(),"VS,HTS,VTC,FB,LBT", "CentralPanel_Text", "56", null, null, "DepositName"),

                                entNameDeposit,
                                CreatorClass.CreatorEntryLine(new BoxView()),
                            },
                        }, lbLayout: "HFE,VFE"),
                    stBottomPanel,
                }
            }, lbLayout: "HFE,VFE", lbColor: "ListInto_Background");

            StGrMain.Children.Add(StackLayoutDepositRename, 0, 2);



            // Popup layers are added after the form so they draw above it, in the order wait,
            // shadow, popup; a row span of 3 makes each cover all three rows.
            StGrMain.Children.Add(SlPopupWaitPage, 0, 0);
            Grid.SetRowSpan(SlPopupWaitPage, 3);
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 3);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 3);

            SetPopupData();
        }

        public void SetPopupData()
        {
            // Five views go into the main popup layer, while WpViewAfter goes into the separate
            // wait layer.
            WpView = new WaitPageView();
            WpViewAfter = new WaitPageView();
            InfoMsgView = new MessageInfoView();
            ErrView = new ErrorView();
            RegView = new RequestInfoView();
            MenuView = new MainMenuView();
            SlPopupPage.Children.Add(WpView);
            SlPopupPage.Children.Add(InfoMsgView);
            SlPopupPage.Children.Add(ErrView);
            SlPopupPage.Children.Add(RegView);
            SlPopupPage.Children.Add(MenuView);
            SlPopupWaitPage.Children.Add(WpViewAfter);

            // Exposes the popup and shadow layers through public fields.
            SlPopExt = SlPopupPage;
            SlShadExt = SlPopupShadowPage;
        }

        /// <summary>
        /// Used by both the top back button and the cancel button: if a popup is showing it only
        /// clears the popups, otherwise it removes this page from navigation.
        /// </summary>
        public void OnButRetClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            try
            {
                // Drops focus from the entry so the keyboard is dismissed; any exception here is
                // ignored so navigation still proceeds.
                entNameDeposit.Unfocus();
            }
            catch { }
            if (SlPopupPage.IsVisible == true)
            {
                isActive = true;
                App.RootPg.clearStackPopup(SlPopupPage, SlPopupShadowPage);
                isActive = false;
            }
            else
            {
                isActive = true;
                Navigation.RemovePage(this);
            }
            isActive = false;
        }

        public void OnButRetMainMenuClicked(object sender, System.EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        /// <summary>
        /// Prefills the entry with the current name so the user edits it rather than typing from
        /// scratch.
        /// </summary>
        public void SetDepositData(DepositItemClass depo)
        {
            pcurritem = depo;
            entNameDeposit.Text = pcurritem.name;
        }

        async void OnButStartRenameClicked(object sender, EventArgs e)
        {
            if (isActive) return;
            isActive = true;
            try
            {
                entNameDeposit.Unfocus();
            }
            catch { }

            vNewDepositName = entNameDeposit.Text;
            // Removes line breaks, e.g. "My\r\nSavings" becomes "MySavings"; a null Text stays
            // null and is passed on as is.
            if (vNewDepositName != null) vNewDepositName = vNewDepositName.Replace("\n", "").Replace("\r", "");
            // отображение ожидания и выполнение переименования депозита
            await App.RootPg.showWaitAsync2(execRenameDeposit, execRenameDepositOk, null, SlPopupPage, SlPopupShadowPage);
            // When RootPg asks for it, waits ConfigClass.waitAfterPush before clearing isActive,
            // so buttons stay blocked for that extra time.
            if (App.RootPg.IsWaitAfterPush) await Task.Delay(ConfigClass.waitAfterPush);

            isActive = false;
        }
        public void execRenameDeposit()
        {
            string vAnswer = "";
            string vDescription = "";
            string vAdditional = "";

            // The result comes back through three out strings; the answer is always recorded with
            // RootPg, and any answer other than "OK" shows the description joined with the
            // additional text as the wait page error.
            DepositClientClass.DepositRename(pcurritem.id, vNewDepositName, out vAnswer, out vDescription, out vAdditional);
            App.RootPg.SetRequestResult(vAnswer);

            if (vAnswer != "OK") App.RootPg.SetWaitPageError(vDescription + vAdditional);
        }
        /// <summary>
        /// Callback handed to showWaitAsync2; any exception from removing the page is swallowed.
        /// </summary>
        public void execRenameDepositOk()
        {
            try
            {
                ClosePage();
            }
            catch { }
        }
        void ClosePage()
        {
            Navigation.RemovePage(this);
        }
    }
}
