/*
 * Shows a popup list of payment sources and reports which one the user picks. A caller fills the
 * list with one of the three SetLocaleParam methods, each of which also stores the callback to run
 * after a pick. Picking a row writes the item to App.RootPg.DialogModalSourceItemSelected, closes
 * the popup and then runs the callback. Swiping left or right closes the popup without a pick.
 * lstSourceCell lays out each row.
 */
using static DalroNo.InputSourceItemClass;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;

namespace ValsaTo
{
    public class SourcePaymentView : ContentView
    {
        /// <summary>
        /// While true, Handle_ItemSelected ignores all selections, so the popup stays open and no
        /// callback runs.
        /// </summary>
        public bool isActive = false;

        /// <summary>
        /// Stored by the SetLocaleParam methods and run after a pick has been published and the
        /// popup closed.
        /// </summary>
        private DialogCallbackFunc internalFunc;

        public ObservableCollection<InputSourceItemClass> inputSourceItemCollection = new ObservableCollection<InputSourceItemClass>();

        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();

        /// <summary>
        /// Row 0 stays empty. The rounded frame covers rows 1–2, the heading sits in row 1 and the
        /// list covers rows 2–3.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "Shadow_Background", "15*,12*,5*,68*", "*");

        private Frame FrRound;

        private StackLayout StackLayoutSource = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
            Padding = new Thickness(10, 0, 10, 0)
        };

        public Label lblhead = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "70", tbText: "SelectItemSpr");

        private ListView lstSourceItem = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "350", "ListInto_Background");

        public SourcePaymentView()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // Both directions use the same handler, so a swipe either way cancels. The same
            // recognizer objects are attached to both the frame and the outer stack.
            var swipeGestureRecognizerleft = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Left
            };
            var swipeGestureRecognizerright = new SwipeGestureRecognizer
            {
                Direction = SwipeDirection.Right
            };
            swipeGestureRecognizerright.Swiped += OnPageCancelClicked;
            swipeGestureRecognizerleft.Swiped += OnPageCancelClicked;

            FrRound = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = 0,
                Padding = 0,
                HasShadow = false,
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                CornerRadius = 20,
                GestureRecognizers = { swipeGestureRecognizerleft, swipeGestureRecognizerright }
            };

            StackLayout StackForm = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { StGrMain },
                GestureRecognizers = { swipeGestureRecognizerleft, swipeGestureRecognizerright }
            };

            Content = StackForm;

            lstSourceItem.ItemTemplate = new DataTemplate(typeof(lstSourceCell));
            lstSourceItem.ItemTapped += Handle_ItemTapped;
            lstSourceItem.ItemSelected += Handle_ItemSelected;
            StackLayoutSource.Children.Add(lstSourceItem);
            StGrMain.Children.Add(FrRound, 0, 1);
            Grid.SetRowSpan(FrRound, 2);
            StGrMain.Children.Add(lblhead, 0, 1);
            StGrMain.Children.Add(StackLayoutSource, 0, 2);
            Grid.SetRowSpan(StackLayoutSource, 2);
        }

        public void SetLocaleParam(string vTypeSource, DialogCallbackFunc InternalExecFunc)
        {
            // Clears the previous result first, so a caller cannot read a stale pick from an
            // earlier popup.
            App.RootPg.DialogModalSourceItemSelected = null;
            inputSourceItemCollection.Clear();
            string vnamesource;
            string verror;
            string verrorpr;
            // The source fills the collection in place and reports failures through the two error
            // strings, not through an exception.
            SourceItemClass.DoInputSourceWithoutPicker(inputSourceItemCollection, vTypeSource, out vnamesource, out verror, out verrorpr);

            // On any error, the message is shown and the method returns before the list is bound
            // and before the callback is stored.
            if (verror != "" || verrorpr != "")
            {
                App.RootPg.SetWaitPageError(verror + verrorpr); return;
            }

            lstSourceItem.ItemsSource = inputSourceItemCollection;

            internalFunc = InternalExecFunc;
        }

        public void SetLocaleParamCurrency(string vTypeSource, string vCurrency, DialogCallbackFunc InternalExecFunc)
        {
            App.RootPg.DialogModalSourceItemSelected = null;
            inputSourceItemCollection.Clear();
            string vnamesource;
            string verror;
            string verrorpr;
            // This does the same as SetLocaleParam, but the lookup also receives vCurrency.
            SourceItemClass.DoInputSourceCurrency(inputSourceItemCollection, vTypeSource, vCurrency, out vnamesource, out verror, out verrorpr);

            if (verror != "" || verrorpr != "")
            {
                App.RootPg.SetWaitPageError(verror + verrorpr); return;
            }

            lstSourceItem.ItemsSource = inputSourceItemCollection;

            internalFunc = InternalExecFunc;
        }

        public void SetLocaleParamExists(ObservableCollection<InputSourceItemClass> inputSourceCollection, DialogCallbackFunc InternalExecFunc)
        {
            App.RootPg.DialogModalSourceItemSelected = null;
            // Setting the source to null first makes the ListView rebind even when the same
            // collection instance is passed again. The caller's collection is shown as is and is
            // not copied into inputSourceItemCollection.
            lstSourceItem.ItemsSource = null;
            lstSourceItem.ItemsSource = inputSourceCollection;

            internalFunc = InternalExecFunc;
        }

        /// <summary>
        /// Resets the selection after a tap, so tapping the same row again still counts as a new
        /// selection. The null selection event this raises is ignored by Handle_ItemSelected.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Both tests are always evaluated. A null item, which comes from the tap reset, or an
            // active state both stop processing here.
            if (e.SelectedItem == null | isActive) return;
            // The result is published before the popup is cleared and before the callback runs, so
            // the callback can read it from App.RootPg.
            App.RootPg.DialogModalSourceItemSelected = (InputSourceItemClass)((ListView)sender).SelectedItem;

            App.RootPg.clearPopupPage();

            if (internalFunc != null)
            {
                internalFunc();
            }
        }

        /// <summary>
        /// Only closes the popup. DialogModalSourceItemSelected stays null from the last
        /// SetLocaleParam call, and internalFunc is not called.
        /// </summary>
        public void OnPageCancelClicked(object sender, EventArgs e)
        {

            App.RootPg.clearPopupPage();
        }

        public class lstSourceCell : ViewCell
        {
            /// <summary>
            /// There are four rows (spacing, name, details, spacing) and five columns. Columns 1–3
            /// share the width 45:40:15 between fixed 10 and 5 side margins.
            /// </summary>
            private Grid grView = CreatorClass.CreatorGrid(new Grid(), grColor: null, lstrowset: "5,30,40,5", lstcolset: "10,45*,40*,15*,5");
            private StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), slColor: "List_Background");

            public Label lblimg = CreatorClass.CreatorLabel(new Label(), "HC,HTS,VTC", "CentralPanel_Text", "80", "FA.Light.LabelStyle", "imagelabel");
            public Label lblns = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBM", "CentralPanel_Text", "60", null, "numbersourcemask");
            public Label lblcur = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 10, 0) }, "HS,HTS,VTC,FB,LBN", "CentralPanel_Text", "70", null, "currencyiso");

            public Label lbFormatAmount = CreatorClass.CreatorLabel(new Label() { Margin = new Thickness(0, 0, 10, 0) }, "HFE,HTE,VTC,FB,LBN", "CentralPanel_Text", "70", null, "reststr");
            public Label lblsource = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBT", "CentralPanel_Text", "60", null, "namesource");

            public lstSourceCell()
            {
                // The amount label is shown only when the bound item's financyaldata_isvisible
                // value is true.
                lbFormatAmount.SetBinding(Label.IsVisibleProperty, "financyaldata_isvisible");

                grView.Children.Add(slView, 0, 0);
                // slView spans the whole grid, so it acts as the row's background behind all the
                // labels.
                Grid.SetRowSpan(slView, 4);
                Grid.SetColumnSpan(slView, 5);

                // The source name spans columns 1–2 in the upper row, with the image label to its
                // right in column 3.
                grView.Children.Add(lblsource, 1, 1);
                Grid.SetColumnSpan(lblsource, 2);
                grView.Children.Add(lblimg, 3, 1);

                // The lower row holds the masked number, the amount and the currency, from left to
                // right.
                grView.Children.Add(lblns, 1, 2);
                grView.Children.Add(lbFormatAmount, 2, 2);
                grView.Children.Add(lblcur, 3, 2);
                // The vertical margin of 5 puts a gap between neighbouring rows in the list.
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
