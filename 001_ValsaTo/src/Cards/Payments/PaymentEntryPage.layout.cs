/*
 * Declares the control fields that the constructor in the other part of PaymentEntryPage fills,
 * and the list cell used for each pay source. There are two popup layers with their own views:
 * SlPopupPage with SlPopupShadowPage for messages and waits, and the V pair that
 * DoBuildEntryContent uses when it submits a step by itself. The cell is built in code on a grid
 * whose labels are bound to the source item's properties.
 */
using Cards.Data;
using Cards.Utils;
using DalroNo;
using ValsaTo;
using Xamarin.Forms;

namespace Cards.Payments
{
    public partial class PaymentEntryPage : ContentPage
    {
        /// <summary>
        /// All of these start as null and are assigned in the constructor, so none of them may be
        /// used before it has run.
        /// </summary>
        public StandartMainEmptyHeader StSlEmptyHaeder = null;
        public StandartNavigateTopPanel StSlNavigatePanel = null;
        public Grid StGrMain = null;

        private StackLayout StackLayoutInfo_MoreInfo = null;

        private StackLayout StackLayoutStartDatazone = null;
        public Grid GrStartDatazone = null;

        //список платежей и действия по управл. ним
        private ListView lstPaySources = null;

        /// <summary>
        /// The four zones that DoChangeUI switches between; all share one cell of GrStartDatazone.
        /// </summary>
        private StackLayout CentralCurrentDatazone = null;
        private StackLayout CentralPaymentEntry = null;
        public Grid GrPaymentEntry = null;

        private StackLayout slPaymentEntryParent = null;
        private ScrollView svPaymentEntryScroller = null;
        /// <summary>
        /// Holds only generated field views plus one trailing filler or waiter label.
        /// DoBuildEntryContent clears it on every rebuild, and DoValidateEntryContent walks it in
        /// order.
        /// </summary>
        private StackLayout slPaymentEntryContainer = null;

        private StandartButtonBottomNext stBottomPanelPaymentEntry = null;
        /// <summary>
        /// The Next container of the entry bar, used as the end of the field navigation chain.
        /// </summary>
        private StackLayout btnPaymentNext = null;

        private StackLayout CentralPaymentReady = null;
        public Grid GrPaymentReady = null;
        private StackLayout StackContainerPaymentAndFee = null;
        private StackLayout slPaySourceInfo = null;
        private StackLayout StackPaymentAndFee = null;
        private StackLayout slOtpCode = null;
        /// <summary>
        /// Typed as Entry but created as an ExtendedEntry by the constructor.
        /// </summary>
        private Entry edtOtpCode = null;
        private StackLayout slPayStatusIndicator = null;
        /// <summary>
        /// Seven alternative bars placed in the same cell of GrPaymentReady, of which DoChangeUI
        /// shows at most one.
        /// </summary>
        private StandartButtonBottomNext grSaveButtons = null;
        private StandartButtonBottomNext grScheduleButtons = null;
        private StandartButtonBottomNext grFinalButtons = null;
        private StandartButtonBottomNext grFinalScheduleButtons = null;
        private StandartButtonBottomNext grApproveButtons = null;
        private StandartButtonBottomNext grApproveScheduleButtons = null;
        private StandartButtonBottomNext grApproveForScheduleButtons = null;

        public SprScheduleView contentTypeSchedule = null;

        private StackLayout CentralPaymentSchedule = null;
        public Grid GrPaymentSchedule = null;
        private StackLayout ContainerPaymentSchedule = null;

        private StandartButtonBottomNext grSaveSchedule = null;

        //форма ожидания
        private StandartMainPageSlPopWait SlPopupShadowPageV = null;
        private StandartMainPageSlPopWait SlPopupPageV = null;
        private WaitPageView WpViewV = null;
        private MessageInfoView InfoMsgViewV = null;
        private ErrorView ErrViewV = null;
        private RequestInfoView RegViewV = null;
        private MainMenuView MenuViewV = null;

        private StandartMainPageSlPopShadow SlPopupShadowPage = null;
        private StandartMainPageSlPopup SlPopupPage = null;
        private WaitPageView WpView = null;
        private MessageInfoView InfoMsgView = null;
        private ErrorView ErrView = null;
        private RequestInfoView RegView = null;
        private MainMenuView MenuView = null;
        private SprSelectView SpView = null;
        private SourcePaymentView SrView = null;

        /// <summary>
        /// Cell for one pay source: a grid of four rows and five columns with a background stack
        /// across all of it and labels bound to namesource, imagelabel, numbersourcemask, reststr
        /// and currencyiso. grView is public because the page's item template attaches the tap
        /// recognizer to it.
        /// </summary>
        public class lstPaySourcesCell : ViewCell
        {
            public Grid grView = null;
            private StackLayout slView = null;
            public Label lblimg = null;
            public Label lblns = null;
            public Label lblcur = null;
            public Label lbFormatAmount = null;
            public Label lblsource = null;

            public lstPaySourcesCell()
            {
                grView = CreatorClass.CreatorGrid(new Grid(), null, "5,30,40,5", "10,45*,40*,15*,5", null, null, false);
                slView = CreatorClass.CreatorListStack(new StackLayout(), "List_Background", null);
                lblimg = CreatorClass.CreatorLabel(new Label(), "HC,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "imagelabel", null, null, null, null);
                lblns = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBM", "CentralPanel_Text", "60", null, "numbersourcemask", null, null, null, null);
                lblcur = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 10, 0) }, "HS,HTS,VTC,FB,LBN", "CentralPanel_Text", "70", null, "currencyiso", null, null, null, null);
                lbFormatAmount = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 10, 0) }, "HFE,HTE,VTC,FB,LBN", "CentralPanel_Text", "70", null, "reststr", null, null, null, null);
                lblsource = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBT", "CentralPanel_Text", "60", null, "namesource", null, null, null, null);
                // The amount label is shown or hidden through the item's financyaldata_isvisible.
                lbFormatAmount.SetBinding(VisualElement.IsVisibleProperty, "financyaldata_isvisible");

                // The background stack is added first so the labels lie above it. The labels use
                // columns 1 to 3 of rows 1 and 2, and the outer rows and columns act as padding.
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 4);
                Grid.SetColumnSpan(slView, 5);
                grView.Children.Add(lblsource, 1, 1);
                Grid.SetColumnSpan(lblsource, 2);
                grView.Children.Add(lblimg, 3, 1);
                grView.Children.Add(lblns, 1, 2);
                grView.Children.Add(lbFormatAmount, 2, 2);
                grView.Children.Add(lblcur, 3, 2);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
