/*
 * Builds a help screen that shows one of three kinds of content in one data area: a zoomable text
 * label, a zoomable image that can be panned, or a web view. Setting InfoText, InfoName, InfoImage
 * or InfoWebUrl first hides all three containers and then shows only the one it fills, so the last
 * setter called decides what is on screen. Every tap and gesture handler shares the isActive flag
 * and returns at once while it is set, so taps that arrive during a handler's awaits are dropped.
 * Popup views sit in a shadow layer and a popup layer that cover the whole grid. The share
 * handlers and the menu handler pass these layers to App.RootPg.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ValsaTo;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NordaLia;
using DalroNo;
using Plugin.PayCards;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

namespace Cards
{
    public class HelpViewerPage : ContentPage
    {
        //###########################################################
        private WaitPageView WpView;
        /// <summary>
        /// Popup child views, created and attached to SlPopupPage by SetPopupData, which the
        /// constructor calls last.
        /// </summary>
        private MessageInfoView InfoMsgView;
        private ErrorView ErrView;
        private RequestInfoView RegView;
        private MainMenuView MenuView;
        public bool IsMenuVisible = true;

        /// <summary>
        /// Raw bytes that OnShareImage writes to a file. The caller sets them apart from InfoImage,
        /// so the shared file holds whatever was assigned here.
        /// </summary>
        public byte[] imageAsBytes;
        //###########################################################

        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
        public StandartMainEmptyHeader StSlEmptyHaeder = new StandartMainEmptyHeader();
        public StandartNavigateTopPanel StSlNavigatePanel;
        /// <summary>
        /// Seven rows weighted 10, 2, 8, 60, 4, 4 and 12 out of 100. The navigation panel sits in
        /// row 0, the data zone spans rows 2 to 6 (8+60+4+4+12 = 88 percent of the height), row 1
        /// stays empty, and the popup layers span all seven rows.
        /// </summary>
        public Grid StGrMain = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "10*,2*,8*,60*,4*,4*,12*", "*");
        public StackLayout StackLayoutStartDatazone;
        //***********************************************************
        public StackLayout slTextContainer;
        public Grid StGrTextContainer;
        public Label lblInfo;
        //***********************************************************
        public Label lbIRead;
        public Label lbIShare;
        //***********************************************************
        public StackLayout slImageContainer;
        public Grid StGrImageContainer;
        public Image imgInfo;
        /// <summary>
        /// Caption above the image. The InfoImage setter first fills it with the loading message,
        /// then replaces it with InfoSubject or hides it.
        /// </summary>
        public Label lblImageLoading = CreatorClass.CreatorLabel(new Label(), "VS,HTC,VTC", "CentralPanel_Text", "42", null, null, "*LoadingInProgress");
        public ScrollView svImageScroll;
        //***********************************************************
        public StackLayout slWebContainer;
        public Grid StGrWebContainer;
        public GeoWebView wvWebView ;

        private StandartMainPageSlPopShadow SlPopupShadowPage = new StandartMainPageSlPopShadow();
        private StandartMainPageSlPopup SlPopupPage = new StandartMainPageSlPopup();
        //+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++

        //---------------------------------------------------------------------------
        //---------------------------------------------------------------------------
        private string _strInfoSubject = "";
        /// <summary>
        /// Text zoom step, from 1 to 3. Each step before the wrap adds 3 to the font size.
        /// </summary>
        private int _txtZoomCount = 1;
        /// <summary>
        /// The constructor replaces this starting value with the label's actual font size once the
        /// label exists, and Internal_ResetTextSize restores that size.
        /// </summary>
        private double _txtBaseTextFontSize = 30;
        //---------------------------------------------------------------------------

        public int HeaderClick = 0;
        /// <summary>
        /// Last name loaded through InfoName. Assigning the same name again skips the reload.
        /// </summary>
        private string _infoName = "";

        //---------------------------------
        private int _imgZoomCount = 1;

        /// <summary>
        /// Builds the page top-down: the header and main grid, then the text, image and web
        /// containers stacked in one data zone, then the popup layers. The image and web stacks
        /// start hidden.
        /// </summary>
        public HelpViewerPage()
        {
            // The page draws its own top panel in grid row 0 instead of the platform navigation
            // bar.
            NavigationPage.SetHasNavigationBar(this, false);
            Content = CreatorClass.CreatorStack(new StackLayout()
            {
                Children =
                {
                    StSlEmptyHaeder,
                    StGrMain,
                },
            }, "HFE,VFE", "AllSpace_Background");

            //***************************************************************
            StSlNavigatePanel = new StandartNavigateTopPanel("*NoCardsGoToAccount", OnReturnClicked, OnHeaderClicked, OnMainMenuClicked);
            //***************************************************************
            lblInfo = CreatorClass.CreatorLabel(new Label(), "HFE,HTS,LBW", "CentralPanel_Text", "42");

                // Tapping the "+ / -" label steps the text zoom through OnZoomTextClicked.
                Label lbIncsize = CreatorClass.CreatorLabel(new Label { Text = "  + / -  " }, "HFE,HTC,VTC", "CentralPanel_Text", "100", null, null, null, null, OnZoomTextClicked);

                StackLayout slIncsize = new StackLayout()
                {
                    Padding = 5,
                    Children =
                    {
                        lbIncsize,
                    },
                };

            StackLayout slIncsizeL = CreatorClass.CreatorStack(slIncsize, "OH,VFE");

                // The read label closes the page through OnReturnClicked. The share label next to
                // it starts hidden until SetTextShare swaps the two.
                lbIRead = CreatorClass.CreatorLabel(new Label(), "HFE,HTE,VTE,FB", "CentralPanel_Text", "50", null, null, "IAllReadText", null, OnReturnClicked);
                lbIShare = CreatorClass.CreatorLabel(new Label { IsVisible = false }, "HFE,HTE,VTE,FB", "CentralPanel_Text", "50", null, null, "*Share", null, OnShareText);

                StackLayout slReadBtnR = new StackLayout()
                {
                    Padding = 5,
                    Children =
                    {
                        lbIRead,lbIShare,
                    },
                };

            StackLayout slReadBtnRL = CreatorClass.CreatorStack(slReadBtnR, "OH,VFE");


                // One row with three columns weighted 30/20/50. The zoom control goes in column 0,
                // the read/share control in column 2, and the middle column stays empty.
                StGrTextContainer = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*", "30*,20*,50*", null, "HS");
                StGrTextContainer.Children.Add(slIncsizeL, 0, 0);
                StGrTextContainer.Children.Add(slReadBtnRL, 2, 0);
                StGrTextContainer.HeightRequest = 50;


            ScrollView svText = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                Content = CreatorClass.CreatorStack(new StackLayout()
                {
                    Spacing = 0,
                    IsClippedToBounds = true,
                    Margin = 0,
                    Padding = 0,
                    Children =
                    {
                        StGrTextContainer,
                        new BoxView
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            HeightRequest = 1,
                            VerticalOptions = LayoutOptions.Start,
                            BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))
                        },
                        lblInfo,
                    },
                }, "HFE"),
            };


            slTextContainer = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = 0,

                Children =
                {
                    CreatorClass.CreatorStack(new StackLayout()
                    {
                        Spacing = 0,
                        Margin = 0,
                        Padding = 0,
                        Children =
                        {
                            svText,
                        }
                    }, "HFE,VFE"),
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))
                    }
                }
            }, "VFE");
            //***************************************************************
            //***************************************************************
                Label lbIncsize2 = CreatorClass.CreatorLabel(new Label { Text = "  + / -  " }, "HFE,HTC,VTC", "CentralPanel_Text", "100", null, null, null, null, OnZoomImageClicked);
                StackLayout slIncsize2 = new StackLayout()
                {
                    Padding = 5,
                    Children =
                        {
                            lbIncsize2,
                        },
                };
            StackLayout slIncsizeL2 = CreatorClass.CreatorStack(slIncsize2, "OH");

                Label lbIShare2 = CreatorClass.CreatorLabel(new Label(), "HFE,HTE,VTC,FB", "CentralPanel_Text", "50", null, null, "*Share", null, OnShareImage);
                StackLayout slReadBtnR2 = new StackLayout()
                {
                    Padding = 5,
                    Children =
                        {
                            lbIShare2,
                        },
                };
            StackLayout slReadBtnRL2 = CreatorClass.CreatorStack(slReadBtnR2, "OH");


            StGrImageContainer = CreatorClass.CreatorGrid(new Grid() { HeightRequest = PrgConstants.GetRealHeightLayoutSize("120") }, "ListInto_Background", "*", "30*,20*,50*", null, "HS");
            StGrImageContainer.Children.Add(slIncsizeL2, 0, 0);
            StGrImageContainer.Children.Add(slReadBtnRL2, 2, 0);
            // Overrides the height passed at construction, so this toolbar ends up 50 units tall
            // like the text toolbar.
            StGrImageContainer.HeightRequest = 50; 

            // A double tap on the image runs the same zoom step as the image "+ / -" label.
            var tgr = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2,
            };
            tgr.Tapped += OnZoomImageClicked;


            // The image stays hidden until the InfoImage setter has set its source and size.
            imgInfo = new Image() { IsOpaque = true, Aspect =Aspect.AspectFit, IsVisible=false };
            imgInfo.GestureRecognizers.Add(tgr);
            RelativeLayout relativeLayout = new RelativeLayout
            {
                IsClippedToBounds = true,
            };
            // The RelativeLayout pins the image at the parent's origin. This lets its WidthRequest
            // and HeightRequest grow past the viewport, and the two-way ScrollView then pans over
            // the enlarged image.
            relativeLayout.Children.Add(imgInfo,
                Constraint.RelativeToParent(parent => parent.X),
                Constraint.RelativeToParent(parent => parent.Y));
            
            svImageScroll = new ScrollView() { Orientation = ScrollOrientation.Both, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, IsClippedToBounds = true, Content = relativeLayout };
            
            StackLayout slstImg = new StackLayout()
            {
                IsVisible = false,
                Spacing = 0,
                Padding = new Thickness(0, 15, 15, 0),
                Children = 
                { 
                    StGrImageContainer, 
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))
                    },
                    lblImageLoading,
                    CreatorClass.CreatorStack(new StackLayout()
                    {
                        Spacing = 0,
                        Margin = 0,
                        Padding = 0,
                        Children =
                        {
                            svImageScroll
                        }
                    }, "HFE,VFE"),
                    new BoxView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1,
                        VerticalOptions = LayoutOptions.End,
                        BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Text"))
                    },

                }
            };

            slImageContainer = CreatorClass.CreatorStack(slstImg, "VFE");

            wvWebView = new GeoWebView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 3000,
                WidthRequest = 3000,
            };
            StGrWebContainer = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background", "*", "*");
            StGrWebContainer.Children.Add(wvWebView, 0, 0);
            StackLayout slstWeb = new StackLayout()
            {
                IsVisible = false,
                Spacing = 0,
                Padding = new Thickness(0, 15, 15, 0),
                Children = 
                { 
                    StGrWebContainer,
                }
            };
            slWebContainer = CreatorClass.CreatorStack(slstWeb, "VFE");

            // The data zone holds all three containers at all times. Switching content only
            // changes their visibility.
            StackLayoutStartDatazone = CreatorClass.CreatorStack(new StackLayout()
            {
                Spacing = 0,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = 0,
                Children =
                {
                    slTextContainer, 
                    slImageContainer,
                    slWebContainer,
                }
            }, "HFE,VFE", "ListInto_Background");

            //***************************************************************
            StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            // The data zone starts at row 2 and, with a span of 5, fills rows 2 to 6.
            StGrMain.Children.Add(StackLayoutStartDatazone, 0, 2);
            Grid.SetRowSpan(StackLayoutStartDatazone, 5);
            // The popup layers are added after the content, so they are drawn above it across all
            // seven rows.
            StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
            Grid.SetRowSpan(SlPopupShadowPage, 7);
            StGrMain.Children.Add(SlPopupPage, 0, 0);
            Grid.SetRowSpan(SlPopupPage, 7);

            // Reads the font size after the label has been created, so text zoom resets return to
            // the label's real starting size.
            _txtBaseTextFontSize = lblInfo.FontSize;
            //***************************************************************
            SetPopupData();
        }

        /// <summary>
        /// Creates a fresh set of popup views and adds them to SlPopupPage. Each call adds another
        /// set, and the constructor makes one call.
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
        }

        public void SetMenuUnVisible() { IsMenuVisible = false; }
        /// <summary>
        /// Hides the read label and shows the share label in the same toolbar slot.
        /// </summary>
        public void SetTextShare()
        {
            lbIRead.IsVisible = false;
            lbIShare.IsVisible = true;
        }


        /// <summary>
        /// Keeps no field of its own. The header text lives in the navigation panel.
        /// </summary>
        public string InfoHead
        {
            get { return StSlNavigatePanel.GetHeaderText(); }
            set { StSlNavigatePanel.SetHeaderText(value); }
        }

        /// <summary>
        /// Caption used by the InfoImage setter and OnShareImage. Changing it does not update an
        /// image already on screen until InfoImage is assigned again.
        /// </summary>
        public string InfoSubject
        {
            get { return _strInfoSubject;}
            set { _strInfoSubject = value;}
        }

        //***************************

        private void Internal_HideAllTypes()
        {
            // Every content setter calls this first, so at most one of the three containers stays
            // visible afterwards.
            slTextContainer.IsVisible = false;
            slImageContainer.IsVisible = false;
            slWebContainer.IsVisible = false;
        }

        //==================================
        public string InfoText
        {
            get
            {
                return lblInfo.Text;
            }
            // Assigning any value, even an empty string, switches the page to text mode.
            set
            {
                Internal_HideAllTypes();
                
                lblInfo.Text = value;
                
                slTextContainer.IsVisible = true;
            }
        }

        private void Internal_ResetTextSize()
        {
            _txtZoomCount = 1;
            lblInfo.FontSize = _txtBaseTextFontSize;
        }


        //-------------------------------------
        bool isActive = false; //--------------
        //-------------------------------------

        private void OnZoomTextClicked(object sender, EventArgs e)
        {
            // Returns at once while another handler holds the shared flag. Otherwise it holds the
            // flag for the rest of this step.
            if (isActive) { return; } isActive = true;

            // If the base size were 30, taps would give 33 (step 2) and 36 (step 3), and the next
            // tap would reset to 30 at step 1. The cycle therefore has three sizes.
            if (_txtZoomCount >= 3)
            {
                Internal_ResetTextSize();
            }
            else
            {
                _txtZoomCount += 1;
                lblInfo.FontSize += 3;
            }

            isActive = false;
        }

        //====================================
        public string InfoName
        {
            get
            {
                return _infoName;
            }
            // An empty name clears the text first but still goes through the duplicate check. If
            // the stored name was already empty the setter stops there; otherwise it stores the
            // empty name and loads it like any other.
            set
            {
                if (value == "")
                {
                    InfoText = "";
                }

                if (_infoName == value)
                {
                    return;
                }

                _infoName = value;
                // The loading message is assigned first, then replaced by the text that
                // GetInfoText returns. The setter waits for that call before it returns.
                InfoText = LocalesClass.GetMessage("LoadingInProgress");
                InfoText = Utils.ReceiverResponse.GetInfoText(_infoName);
            }
        }

        //***************************
        public ImageSource InfoImage
        {
            get
            {
                return imgInfo.Source;
            }
            // The order matters: hide everything, show the loading caption and the image
            // container, set the source, fit the image to the viewport, set the caption, and only
            // then make the image visible.
            set
            {
                Internal_HideAllTypes();

                imgInfo.IsVisible = false;

                lblImageLoading.Text = LocalesClass.GetMessage("LoadingInProgress");
                lblImageLoading.IsVisible = true;

                slImageContainer.IsVisible = true;

                imgInfo.Source = value;
                

                // Puts the zoom back to step 1, fitted to the scroll view's current size.
                Internal_ResetImageSize();

                // With no subject, the loading caption is hidden. With one, the caption stays
                // visible and shows the subject.
                if (_strInfoSubject == "" || _strInfoSubject == null)
                {
                    lblImageLoading.IsVisible = false;
                }
                else
                {
                    lblImageLoading.Text = _strInfoSubject;
                }

                imgInfo.IsVisible = true;
            }
        }

        //***************************
        private void Internal_ResetImageSize()
        {
            // Step 1 means the image request equals the scroll view's current width and height, so
            // the whole image fits the viewport.
            _imgZoomCount = 1;
            imgInfo.WidthRequest = (svImageScroll.Width);
            imgInfo.HeightRequest = (svImageScroll.Height);
        }


        //=====================================
        private void OnZoomImageClicked(object sender, EventArgs e)
        {
            if (isActive) { return; } isActive = true;

            // Each step doubles the current rendered size. Starting from a 300 by 400 viewport,
            // steps give 600 by 800, then 1200 by 1600, and a fourth tap returns to 300 by 400.
            if (_imgZoomCount >= 3)
            {
                Internal_ResetImageSize();
            }
            else
            {
                _imgZoomCount += 1;

                // Doubles the rendered Width and Height, not the earlier requests, so each step
                // builds on the size actually laid out.
                imgInfo.WidthRequest = 2 * imgInfo.Width;
                imgInfo.HeightRequest = 2 * imgInfo.Height;
            }

            isActive = false;
        }


        //++++++++++++++++++++++++++++
        private void Internal_DisablePopupMenu()
        {
            // Hides the top panel's menu and removes the padding around the web container and the
            // data zone (10 on each side before), so web content gets the full width.
            StSlNavigatePanel.HideMenu();
            slWebContainer.Padding = new Thickness(0, 0, 0, 0);
            StackLayoutStartDatazone.Padding = new Thickness(0, 0, 0, 0);
        }


        /// <summary>
        /// Switching to web mode hides the other containers, hides the panel menu and drops the
        /// zone padding before the new source loads.
        /// </summary>
        public WebViewSource InfoWebUrl
        {
            get
            {
                return wvWebView.Source;
            }
            set
            {
                Internal_HideAllTypes();
                Internal_DisablePopupMenu();
                DependencyService.Get<IClearCache>().Clear(); // Чистим кэш перед запросами
                
                wvWebView.Source = value;
               
                slWebContainer.IsVisible = true;
            }
        }

        //***************************
        private async void OnHeaderClicked(object sender, EventArgs e)
        {
            // A HeaderClick of 0 turns the header toggle off. A value of 1 loads one page and sets
            // 2; a value of 2 loads the other page and sets 1, so each tap alternates between the
            // two.
            if (isActive || HeaderClick == 0) { return; } isActive = true;

            if(HeaderClick == 1)
            {
                InfoHead = DalroNo.LocalesClass.GetMessage("ToBankDepartmentSmall");
                // Appends the current time as a 14-digit yyyyMMddHHmmss query, so each request URL
                // differs from the last. The string becomes a web source through the InfoWebUrl
                // setter.
                InfoWebUrl = ConfigClass.BankomatPageAddress +"?"+ DateTime.Now.ToString("yyyyMMddHHmmss");
                HeaderClick = 2;
            }
            else
            {
                InfoHead = DalroNo.LocalesClass.GetMessage("ToBankCashBoxSmall");
                InfoWebUrl = ConfigClass.DivisionPageAddress + "?" + DateTime.Now.ToString("yyyyMMddHHmmss");
                HeaderClick = 1;
            }
            // The flag stays set during the configured delay, so taps inside that window are
            // ignored.
            await Task.Delay(ConfigClass.waitAfterPushWeb);
            isActive = false;
        }

        //=========================
        private async void OnShareText(object sender, EventArgs e)
        {
            if (isActive) { return; } isActive = true;

            try
            {
                // Without storage permission, it shows an error popup and stops. If the permission
                // check itself throws, the handler stops silently.
                if (!DependencyService.Get<IDevicePermission>().GetPermissionStorage())
                {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DevicePermissionStorage"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }
            }catch
            {
                isActive = false;
                return;
            }
            


            // Shares the label's current text, not InfoName, with the page's Title as the share
            // title.
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = lblInfo.Text,
                Title = Title
            });
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }

        //========================  
        private async void OnShareImage(object sender, EventArgs e)
        {
            if (isActive) { return; } isActive = true;

            try
            {
                if (!DependencyService.Get<IDevicePermission>().GetPermissionStorage())
                {
                    App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("DevicePermissionStorage"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
                    isActive = false;
                    return;
                }
            }
            catch
            {
                isActive = false;
                return;
            }



            string s = _strInfoSubject;
            if (s == "" || s == null)
            {
                s = StSlNavigatePanel.GetHeaderText();
            }

            try
            {
                // A timestamped file name in the app cache directory, so each share writes a new
                // file.
                string imgName = "IMG_BRIVILIN_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".png";
                string localPath = System.IO.Path.Combine(FileSystem.CacheDirectory, imgName);

                // If imageAsBytes was never assigned, the write throws, and the catch below shows
                // the write error popup instead of sharing.
                File.WriteAllBytes(localPath, imageAsBytes);

                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = Title,
                    File = new ShareFile(localPath),
                });
            }
            catch
            {
                // The same popup covers both a failed file write and a failed share request.
                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("AlertNotWriteExtendedFile"), LocalesClass.GetMessage("ERROR"), LocalesClass.GetMessage("OK"), "", null, SlPopupPage, SlPopupShadowPage);
            }
            if (App.RootPg.IsWaitAfterPush)
            {
                await Task.Delay(ConfigClass.waitAfterPush);
            }
            isActive = false;
        }




        //-------------------------------------------------------------
        // Нажатие кнопку Главного меню, Вернуться в предыдущее окно
        public void OnReturnClicked(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack instead of popping it.
            if (isActive) { return; } isActive = true;
            Navigation.RemovePage(this);
        }

        public void OnMainMenuClicked(object sender, EventArgs e)
        {
            if (isActive) { return; } isActive = true;
            // Hands the popup layers to App.RootPg, which fills them with the menu.
            App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
            isActive = false;
        }

        //=========================================
        private double initialX;
        private double finalX;

        /// <summary>
        /// initialX takes the first nonzero TotalX of the pan and finalX the latest one. On
        /// completion, a final position left of the first one opens the menu. For example, Running
        /// values -5, -40 and -90 give initialX -5 and finalX -90; since -5 &gt; -90, the menu
        /// opens.
        /// </summary>
        private void OnSwipeRightToLeft(object sender, PanUpdatedEventArgs e)
        {
            // Pans are ignored unless the top panel's menu is visible.
            if (!StSlNavigatePanel.IsMenuVisible()) { return; }

            if (isActive)
                return;
            isActive = true;
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    initialX = 0;
                    finalX = 0;
                    break;

                case GestureStatus.Running:
                    if (initialX == 0)
                    {
                        initialX = e.TotalX;
                    }
                    else
                    {
                        finalX = e.TotalX;
                    }
                    break;

                case GestureStatus.Completed:
                    if (initialX > finalX)
                    {
                        App.RootPg.setMenuPopupPage(SlPopupPage, SlPopupShadowPage);
                    }
                    initialX = 0;
                    finalX = 0;
                    break;
            }
            isActive = false;
        }
    }
}
