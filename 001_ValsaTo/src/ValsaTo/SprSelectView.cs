using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using DalroNo;
using NordaLia;

namespace ValsaTo
{
    /// <summary>
    /// The reference list picker shown in a page's popup by RootPage.showSprItemViewDialog. A pick
    /// stores the item's index in the given collection in App.RootPg.DialogModalItemIndex, closes
    /// the popup and runs the callback. The typed text filters the rows by name, unless StyleForm
    /// is "nofilter".
    /// </summary>
    public class SprSelectView : ContentView
    {
        public bool isActive = false;

        private DialogCallbackFunc internalFunc;

        private ObservableCollection<SprItemClass> sprItemCollection = new ObservableCollection<SprItemClass>();

        /// <summary>
        /// Row 0 is open shaded space, row 1 the header, row 2 the filter and row 3 the list.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "Shadow_Background", "15*,12*,10*,63*", "*");

        private Frame FrRound;

        private StackLayout StackLayoutSpr = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
            Padding = new Thickness(10, 0, 10, 0)
        };

        private StackLayout StackLayoutFind = new StackLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(20, 0, 20, 0),
            Spacing = 0
        };

        public Label lblhead = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTC,VTC", "CentralPanel_Text", "70", tbText: "SelectItemSpr");

        private ExtendedEntry entFind;

        private ListView lstSprItem = CreatorClass.CreatorListView(new ListView(ListViewCachingStrategy.RecycleElement), "150", "ListInto_Background");

        public SprSelectView()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            // Both swipe directions and a tap on the shaded space cancel the popup.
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

            StackLayout StackLayoutShadow = CreatorClass.CreatorStack(new StackLayout(), "HFE,VFE", null, OnPageCancelClicked);

            entFind = CreatorClass.CreatorEntry(new ExtendedEntry(), "HFE,VEE", "Text", "60", "TransferSearch", null, OnFindTextChanged);
            StackLayoutFind.Children.Add(entFind);
            StackLayoutFind.Children.Add(CreatorClass.CreatorEntryLine(new BoxView()));

            lstSprItem.HasUnevenRows = true;
            lstSprItem.ItemTemplate = new DataTemplate(typeof(lstSprCell));
            lstSprItem.ItemTapped += Handle_ItemTapped;
            lstSprItem.ItemSelected += Handle_ItemSelected;
            StackLayoutSpr.Children.Add(lstSprItem);

            // The rounded frame spans the header and filter rows, behind them; the list fills the
            // last row.
            StGrMain.Children.Add(StackLayoutShadow, 0, 0);
            StGrMain.Children.Add(FrRound, 0, 1);
            Grid.SetRowSpan(FrRound, 2);
            StGrMain.Children.Add(lblhead, 0, 1);
            StGrMain.Children.Add(StackLayoutFind, 0, 2);
            StGrMain.Children.Add(StackLayoutSpr, 0, 3);
        }

        /// <summary>
        /// Shows items. vTypeSource is not used by this picker. defdata, when given, is the name
        /// shown now, and the list is scrolled to it.
        /// </summary>
        public void SetLocaleParam(string vTypeSource, ObservableCollection<SprItemClass> items, DialogCallbackFunc InternalExecFunc, string StyleForm, string defdata)
        {
            // Resets the previous choice first, so a caller never sees a stale index.
            App.RootPg.DialogModalItemIndex = -1;
            sprItemCollection = items ?? new ObservableCollection<SprItemClass>();
            internalFunc = InternalExecFunc;

            StackLayoutFind.IsVisible = StyleForm != "nofilter";
            entFind.TextChanged -= OnFindTextChanged;
            entFind.Text = "";
            entFind.TextChanged += OnFindTextChanged;

            lstSprItem.ItemsSource = null;
            lstSprItem.ItemsSource = sprItemCollection;

            if (defdata != null)
            {
                SprItemClass current = sprItemCollection.FirstOrDefault(x => x.name == defdata);
                if (current != null)
                {
                    lstSprItem.ScrollTo(current, ScrollToPosition.MakeVisible, false);
                }
            }
        }

        /// <summary>
        /// Puts text into the filter, which filters the list at once.
        /// </summary>
        public void SetFindText(string findText)
        {
            entFind.Text = findText;
        }

        void OnFindTextChanged(object sender, TextChangedEventArgs e)
        {
            string findText = (e.NewTextValue ?? "").Trim();
            if (findText == "")
            {
                lstSprItem.ItemsSource = sprItemCollection;
                return;
            }
            lstSprItem.ItemsSource = sprItemCollection
                .Where(x => x.name != null && x.name.IndexOf(findText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList();
        }

        /// <summary>
        /// Clears the selection after each tap so that tapping the same row again raises
        /// ItemSelected again; the null selection this makes is ignored in Handle_ItemSelected.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null || isActive) return;
            // The index is taken in the collection the caller gave, not in the filtered rows.
            App.RootPg.DialogModalItemIndex = sprItemCollection.IndexOf((SprItemClass)e.SelectedItem);

            App.RootPg.clearPopupPage();

            if (internalFunc != null)
            {
                internalFunc();
            }
        }

        /// <summary>
        /// Closes the popup without a pick or a callback; DialogModalItemIndex stays -1.
        /// </summary>
        public void OnPageCancelClicked(object sender, EventArgs e)
        {
            App.RootPg.clearPopupPage();
        }

        /// <summary>
        /// The row template: the item's name over the list background.
        /// </summary>
        public class lstSprCell : ViewCell
        {
            private Grid grView = CreatorClass.CreatorGrid(new Grid(), grColor: null, lstrowset: "5,Auto,5", lstcolset: "10,*,10");
            private StackLayout slView = CreatorClass.CreatorListStack(new StackLayout(), slColor: "List_Background");

            public Label lblname = CreatorClass.CreatorLabel(new Label(), "HFE,VFE,HTS,VTC,LBW", "CentralPanel_Text", "60", null, "name");

            public lstSprCell()
            {
                grView.Children.Add(slView, 0, 0);
                Grid.SetRowSpan(slView, 3);
                Grid.SetColumnSpan(slView, 3);

                grView.Children.Add(lblname, 1, 1);
                grView.Margin = new Thickness(0, 5, 0, 5);
                View = grView;
            }
        }
    }
}
