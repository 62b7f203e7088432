/*
 * A Xamarin.Forms page that walks the user, one item at a time, through a package of documents
 * loaded for a client, where each item is either a photo to take or a JSON form to fill in.
 * DoCamera loads the package into imagePhotoItemCollection and DoCameraOk shows the intro panel;
 * the start button swaps to the capture grid, and NextStep/ReturnStep move vCurrentImage, saving a
 * form first, then reload the item through loadCurrentImageId and SetCurrentImageId. Photos arrive
 * through MessagingCenter as byte arrays and are kept as base64 in app properties keyed by item
 * index, while forms are built by parseForm and read back by saveForm. Handlers share the isActive
 * flag to drop repeated taps, and the save button checks every item before
 * CurrencyClass.ImageDocumentSave runs under a wait popup.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using DalroNo;

namespace ValsaTo
{
	/// <summary>
	/// The whole layout is built in code in the constructor: a main grid holds the navigation
	/// panel, a header, two panels that take turns in the same cells (intro help and photo
	/// capture), and popup layers on top.
	/// </summary>
	public class CameraPage : ContentPage
	{
		/// <summary>
		/// Items of the loaded package, addressed by vCurrentImage; typedoc "0" marks a photo item
		/// and any other value a form item, and the photo data itself lives in app properties, not
		/// in the item.
		/// </summary>
		public ObservableCollection<ImagePhotoItemClass> imagePhotoItemCollection= new ObservableCollection<ImagePhotoItemClass>();

		// свайп
		double initialX = 0, finalX = 0, initialY = 0, finalY = 0;

        /// <summary>
        /// Re-entry guard: handlers return at once while it is true, set it at the start and clear
        /// it at the end, so a second tap during a handler is ignored.
        /// </summary>
        public bool isActive = false;
		
		// для клиента
		public string vInfoClientId = "";
		
		// ид образа
		public int vCurrentImage = 0;
		/// <summary>
		/// The item index itself is vCurrentImage above; this holds that item's imageid and is
		/// refreshed by loadCurrentImageId on every move.
		/// </summary>
		public string vCurrentImageId="";
		
		/// <summary>
		/// Base64 of the full photo bytes for the current item; an empty string means no photo has
		/// been taken yet.
		/// </summary>
		public string vCurrentContext = "";
		/// <summary>
		/// Base64 of the thumbnail shown in img; its emptiness decides whether the placeholder
		/// prompt or the photo is shown.
		/// </summary>
		public string vCurrentContextThumbnail = "";

		/// <summary>
		/// Copied from the current item by loadCurrentImageId and pushed to the labels by
		/// SetCurrentImageId.
		/// </summary>
		public string vCurrentNameHeader = "";
	    public string vCurrentInstruction = "";

	    /// <summary>
	    /// Filled by saveImageTo when the save result is not "OK" and shown by saveImageToError.
	    /// </summary>
	    public string vImageError = "";
		
		// прогресс-бар
		private WaitPageView WpView;

		// сообщение
		private MessageInfoView InfoMsgView;

		// сообщение об ошибке
		private ErrorView ErrView;

		// запрашивающий информацию
		private RequestInfoView RegView;

		// главное меню
		private MainMenuView MenuView;

		// верхняя кнопка и баннер
		public StandartMainEmptyHeader StSlEmptyHaeder;

		// панель и кнопка возврата в меню
		public StandartNavigateTopPanel StSlNavigatePanel;

		/// <summary>
		/// Seven star rows (10,2,9,63,2,2,12, which add up to 100): row 0 holds the navigation
		/// panel, row 2 the header, row 3 spanning four rows the content panels, and the popups
		/// span all seven.
		/// </summary>
		public Grid StGrMain;

		/// <summary>
		/// Header shown while items are being captured; its text is the current item's nameheader.
		/// </summary>
		private Label lblNameHeader;

	    /// <summary>
	    /// Header variant shown on the intro panel and hidden again when scanning starts.
	    /// </summary>
	    private Label lblNameInstrHeader;
		
		// шапка
		private StackLayout StackLayoutNameHeader;
		
		// стэк для инструкции по съемке
		private StackLayout StackLayoutTakeInstrPhoto;
		
		/// <summary>
		/// Holds the intro text and the no-data text; DoCameraOk makes exactly one of them visible.
		/// </summary>
		private StackLayout StackLayoutHelpInstruction;
		/// <summary>
		/// Wrapper around the start button so that DoCameraOk can hide it when the package is
		/// empty.
		/// </summary>
		private StackLayout btnStartImageScan;

		private Label lblHelpInstruction;

		private Label lblHelpImageNoData;

		// стэк для снятия фото
		private StackLayout StackLayoutTakePhoto;

	    /// <summary>
	    /// Rows 2,66,12,20: row 1 holds the image or the form, row 2 the instruction, row 3 the
	    /// bottom buttons.
	    /// </summary>
	    private Grid StGrPhoto;
			
		// стэк для выбранного образа
	    private StackLayout StackLayoutSelectedImage;
    
		/// <summary>
		/// Wraps img so that ClearCurrentImg can hide and show it around a source change.
		/// </summary>
		private StackLayout SlImage;
		private Image img;
			
		/// <summary>
		/// Placeholder shown instead of the photo while the current photo item has no thumbnail.
		/// </summary>
		private StackLayout StackNeedImage;
		private Label lblNeedImage;
	    
		// стэк для выбранного формуляра
	    private StackLayout StackLayoutSelectedForm;
	    /// <summary>
	    /// Container of the form input views; parseForm rebuilds it and saveForm reads its children
	    /// back in the same order as the JSON fields.
	    /// </summary>
	    private StackLayout StackLayoutContextForm;
		
		private StackLayout StackLayoutInstruction;
		private Label lblInstruction;
		
		/// <summary>
		/// Bottom bar with five captions and handlers, in this order: ReturnStep, ClearImageData,
		/// PhotoTake, NextStep, PhotoSave.
		/// </summary>
		private StandartButtonBottom slNextStep;
		
		/// <summary>
		/// Shadow layer drawn behind SlPopupPage; both are handed to App.RootPg whenever a popup is
		/// shown or cleared.
		/// </summary>
		private StandartMainPageSlPopShadow SlPopupShadowPage;
		private StandartMainPageSlPopup SlPopupPage;
		
		/// <summary>
		/// Builds every view, wires the MessagingCenter subscriptions, then creates the popup views
		/// and starts the client info request; SetPopupData must run after SlPopupPage exists.
		/// </summary>
		public CameraPage()
		{
			// The page draws its own top panel, so the platform navigation bar is turned off.
			NavigationPage.SetHasNavigationBar(this, false);

			// верхняя кнопка и баннер
			StSlEmptyHaeder = new StandartMainEmptyHeader();

		    // Row proportions are explained on the StGrMain field.
		    StGrMain = CreatorClass.CreatorGrid(new Grid() ,"ListInto_Background",
		        "10*,2*,9*,63*,2*,2*,12*",
		        "*", null);

		    // панель и кнопка возврата в меню
		    StSlNavigatePanel = new StandartNavigateTopPanel(LocalesClass.GetMessage("PhotoHeader"),
		        OnButRetClicked, null, OnButRetMainMenuClicked, null, null, null);
			
			// шапка
			lblNameHeader = CreatorClass.CreatorLabel(new Label() { IsVisible = false, Margin = 5}, "HC,VC,HTC,VTC,FB",
				"CentralPanel_Text", "50", null);
            
		    // Starts hidden; DoCameraOk shows it for the intro and OnButStartScanClicked hides it.
		    lblNameInstrHeader = CreatorClass.CreatorLabel(new Label() { IsVisible = false, Margin = 5 }, "HC,VC,HTC,VTC,FB",
		        "CentralPanel_Text", "50", null);

            StackLayoutNameHeader = CreatorClass.CreatorStack(new StackLayout()
            { Padding = 0,
                Children =
					{
						lblNameHeader,
                        lblNameInstrHeader
					}
            }, "HFE,VFE", "ListInto_Background", null, null);
			
			// стэк для инструкции по съемке
		    btnStartImageScan = CreatorClass.CreatorStack(new StackLayout()
		    {
		        Margin = 0,
		        Padding = 0,
                Spacing = 0,
		        Children =
		        {
		            new StandartActiveButton("PhotoImageStartScan", "60",
		                OnButStartScanClicked, null, null)
		        }
		    }, "HFE" );

			
		    // Both help labels start hidden until DoCameraOk knows whether the package has any
		    // items.
		    lblHelpInstruction = CreatorClass.CreatorLabel(new Label() { IsVisible = false},
		        "HS,HTS", "CentralPanel_Text", "56", null,
		        null, "PhotoInstruction");
            
            lblHelpImageNoData = CreatorClass.CreatorLabel(new Label() { IsVisible = false },
		        "HS,HTS", "CentralPanel_Text", "50", null,
		        null, "PhotoImageNoData");

            StackLayoutHelpInstruction = CreatorClass.CreatorStack(new StackLayout()
		    {
                Children =
                {
                    lblHelpInstruction,
                    lblHelpImageNoData
                }
		    }, "HFE");
			
			StackLayoutTakeInstrPhoto = CreatorClass.CreatorStack(new StackLayout()
			{
			    Margin = new Thickness(10, 0, 10, 0),
				Padding = 0,
				Spacing = 0,
				Children =
				{
					new StandartScrollView()
					{
						Content = CreatorClass.CreatorMaterialStack(new StackLayout()
						{
						    Margin = new Thickness(10, 0, 10, 0),
                            Padding = 0,
							Spacing = 0,
							Children = {
                                new StackLayout() { HeightRequest = 10},
                                StackLayoutHelpInstruction,
                                new StackLayout() { HeightRequest = 10},
                                btnStartImageScan,
                                new StackLayout() { HeightRequest = 10}
                            }
						}, "List_Background")
					},
				}
			}, "HFE", "ListInto_Background");
			

			// стэк для снятия фото
		    StGrPhoto = CreatorClass.CreatorGrid(new Grid(), "ListInto_Background",
						"2*,66*,12*,20*",
						"*", null);
			
			// стэк для выбранного образа
		    img = new Image
		    {
		        Aspect = Aspect.AspectFit,
		        HorizontalOptions = LayoutOptions.FillAndExpand,
		        VerticalOptions = LayoutOptions.Start
		    };

			// Single-child stack so the image can be hidden and shown as one block.
			SlImage = CreatorClass.CreatorStack(new StackLayout()
			{
				Spacing = 0,
				Children =
				{
					img
				}
			}, "HFE");
			
			// Tapping the placeholder text launches the camera, the same as the PhotoTake button.
			lblNeedImage = CreatorClass.CreatorLabel(new Label(), "HC,VC,HTV,VTC,FB",
				"CentralPanel_Text", "70", null, null, "PhotoMakePlease", null, OnButMakePhotoClicked);
			
		    StackNeedImage = CreatorClass.CreatorStack(new StackLayout()
			{
				Padding = new Thickness(80, 0, 80, 0),
				Children = 
				{
					lblNeedImage
				}
			}, "HFE,VFE");
			
			// Scrollable photo plus placeholder; it shares row 1 of StGrPhoto with the form stack.
			StackLayoutSelectedImage = CreatorClass.CreatorStack(new StackLayout()
			{
			    Margin = new Thickness(10, 0, 10, 0),
				Padding = 0,
				Spacing = 0,
				Children =
				{
					new StandartScrollView()
					{
						Content = SlImage
					},
					StackNeedImage
				}
			}, "HFE,VFE", "ListInto_Background");
			
			
			// стэк для выбранного формуляра
            StackLayoutContextForm = CreatorClass.CreatorStack(new StackLayout() { Spacing = 0 }, "HFE");
		    // Starts hidden; loadCurrentImageId keeps exactly one of the form and image stacks
		    // visible for the current item.
		    StackLayoutSelectedForm = CreatorClass.CreatorStack(new StackLayout()
		    {
		        Margin = new Thickness(10, 0, 10, 0),
                Padding = 0,
                Spacing = 0,
                IsVisible = false,
		        Children =
		        {
		            new StandartScrollView()
		            {
		                Content = StackLayoutContextForm
		            }
		        }
		    }, "HFE,VFE", "ListInto_Background");
			
		    // Shows the current item's instruction in row 2 of the photo grid.
		    lblInstruction = CreatorClass.CreatorLabel(new Label() { Margin = 5}, "HC,VC,HTV,VTC",
		        "CentralPanel_Text", "48", null);

            StackLayoutInstruction = CreatorClass.CreatorStack(new StackLayout()
            {
                Margin = new Thickness(5,0,5,0),
                Padding = 0,
                Spacing = 0,
                Children =
				{
					new StandartScrollView()
                    {
                        Content = CreatorClass.CreatorStack(new StackLayout()
                        {
                            Spacing = 0,
                            Children = {   lblInstruction }
                        },"VFE")
                    }
				}

            }, "HFE,VFE", "ListInto_Background");
			
			// ниже - кнопки
		    slNextStep = new StandartButtonBottom("250", 5, "ReturnStep,ClearImageData,PhotoTake,NextStep,PhotoSave",
					         "",
		                     OnButReturnStepClicked,
		                     OnButImageClearClicked, 
						     OnButMakePhotoClicked, 
		                     OnButNextStepClicked,
		                     OnButSavePhotoClicked);  

			// Arguments come as number/flag pairs, and the numbers 1 to 5 follow the caption order
			// above; this first call sets every slot to false.
			slNextStep.setVisibleToLabel(1, false, 2, false, 3, false, 0, false, 5, false);

		    // The image and form stacks sit in the same cell, so the visibility switch in
		    // loadCurrentImageId decides which one the user sees.
		    StGrPhoto.Children.Add(StackLayoutSelectedImage, 0, 1);
		    StGrPhoto.Children.Add(StackLayoutSelectedForm, 0, 1);
		    StGrPhoto.Children.Add(StackLayoutInstruction, 0, 2);
		    StGrPhoto.Children.Add(slNextStep, 0, 3);
            

		    // Hidden until the user presses the start button on the intro panel.
		    StackLayoutTakePhoto =
		        CreatorClass.CreatorStack(new StackLayout() {IsVisible = false,
                    Children = { StGrPhoto}},
					"HFE,VFE");

		    StGrMain.Children.Add(StSlNavigatePanel, 0, 0);
            StGrMain.Children.Add(StackLayoutNameHeader, 0, 2);
			
			// The intro panel and the capture panel take the same rows 3 to 6; only one is visible
			// at a time.
			StGrMain.Children.Add(StackLayoutTakeInstrPhoto, 0, 3);
			Grid.SetRowSpan(StackLayoutTakeInstrPhoto, 4);

			StGrMain.Children.Add(StackLayoutTakePhoto, 0, 3);
			Grid.SetRowSpan(StackLayoutTakePhoto, 4);
			
			// попап
			SlPopupShadowPage = new StandartMainPageSlPopShadow();
			SlPopupPage = new StandartMainPageSlPopup();

			// Added after the content so it draws above it; the popup is added after the shadow so
			// it draws above the shadow.
			StGrMain.Children.Add(SlPopupShadowPage, 0, 0);
			Grid.SetRowSpan(SlPopupShadowPage, 7);

			StGrMain.Children.Add(SlPopupPage, 0, 0);
			Grid.SetRowSpan(SlPopupPage, 7);
			

			// маршаллинг от платформы
			MessagingCenter.Subscribe<byte[], byte[]>(this, "ImageSelected", (argsThumbnail, args) =>
				{
					// The message may arrive off the UI thread, so every view and field update is
					// moved to the main thread.
					Device.BeginInvokeOnMainThread(() => 
					{
						// A collection is forced before and after the conversions because each
						// photo is held as bytes, base64 and a stream at once.
						System.GC.Collect();
						
						vCurrentContextThumbnail = Convert.ToBase64String(argsThumbnail);
						// The stream factory reads the field when the image loads, not when the
						// source is set, so the field has to hold the thumbnail first.
						img.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(vCurrentContextThumbnail)));
												
						vCurrentContext = Convert.ToBase64String(args);
						// Runs only after both fields are set, because it writes both of them to
						// app properties and shows or hides the placeholder from the thumbnail.
						saveCurrentContext();

						System.GC.Collect();

						// Shows the bar again after OnButMakePhotoClicked hid it.
						slNextStep.IsVisible = true;
					});
				});

			// передача из платформы
			MessagingCenter.Subscribe<byte[]>(this, "ImageShowButtons", (args) =>
				{
					// Brings the bar back without touching the image or the stored data.
					Device.BeginInvokeOnMainThread(() => slNextStep.IsVisible = true);
				});


			
			// добавляем всё в стэк основной страницы
			Content = CreatorClass.CreatorStack(new StackLayout() { Children =
									{
										StSlEmptyHaeder,
								     	StGrMain
									}}, "HFE,VFE", "ListInto_Background");
			
			// Fills SlPopupPage with the wait, message, error, request and menu views.
			SetPopupData();
			
			// The out results of the client info call are not used by this page.
			DoClientInfo();

		}
		
		// установка данных попап-страниц
		public void SetPopupData()
		{
			// One of each popup view; App.RootPg shows them inside SlPopupPage.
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

		/// <summary>
		/// Back button: if a popup is open it only closes the popups, otherwise it removes this
		/// page; isActive stays true after removal, so later taps on this page are ignored.
		/// </summary>
		public void OnButRetClicked(object sender, EventArgs e)
		{
            if (isActive)
                return;

			if (this.SlPopupPage.IsVisible) //showed
			{
				isActive = true;
				App.RootPg.clearStackPopup(this.SlPopupPage, this.SlPopupShadowPage);
				isActive = false;
				return;
			}
			else
			{
                isActive = true;
                Navigation.RemovePage(this);
            }
		}

		/// <summary>
		/// Opens the main menu only when no client id is set, and does nothing otherwise.
		/// </summary>
		public void OnButRetMainMenuClicked(object sender, EventArgs e)
		{
            isActive = true;

            if (this.vInfoClientId == null || this.vInfoClientId == "")
			{
				App.RootPg.setMenuPopupPage(this.SlPopupPage, this.SlPopupShadowPage);
			}
            isActive = false;
        }

		/// <summary>
		/// Hides the bar, sets the target file name and launches the camera on the main thread;
		/// nothing is returned here, and the page's image state changes only when ImageSelected is
		/// received.
		/// </summary>
		public void OnButMakePhotoClicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() => 
			{
				slNextStep.IsVisible = false;
				
				// Grab a file system reference to the given filename
				string fileNameImg = SetImageFileName();
				
				CameraInterface ci = DependencyService.Get<CameraInterface>();

				ci.LaunchCamera(FileFormatEnum.JPEG, fileNameImg);
				
	            // Availability is checked after the launch call; when the camera is missing the
	            // bar is restored and an error message is shown.
	            if (!ci.IsCameraAvailable())
	            {
	                slNextStep.IsVisible = true;
	                App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("PhotoCameraNotAccess"), LocalesClass.GetMessage("ERROR"),
	                   LocalesClass.GetMessage("OK"), "", null, this.SlPopupPage, this.SlPopupShadowPage);  
	            }
			});
		}
		

		// свайп начат
		// запоминаем в переменные number, если пришёл флаг GestureStatus.Started
		void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
            // Pan handler: isActive is set and cleared within the same call, so it only drops
            // events that arrive while one is being handled.
            if (isActive)
                return;
            isActive = true;

			// A new gesture clears all four coordinates.
			if (e.StatusType == GestureStatus.Started)
				{
					initialX = finalX = initialY = finalY = 0;
				}
			else if (e.StatusType == GestureStatus.Running)
				{
					// get current coordinates
					if (initialX == 0)
						initialX = e.TotalX;
					else
						finalX = e.TotalX;
					// Zero counts as not set, so the first non-zero TotalX/TotalY becomes the
					// start and later samples overwrite the end; for example samples 4, -30, -85
					// give initialX 4 and finalX -85.
					if (initialY == 0)
						initialY = e.TotalY;
					else
						finalY = e.TotalY;
				}
			else if (e.StatusType == GestureStatus.Completed)
				{
					// check swipe direction
					// horizontal direction
					if (initialX < finalX)
					{
					}
					else if ((initialX) > finalX)
					{
						// A leftward swipe (start greater than end, such as 4 against -85) opens
						// the main menu when no client is set; a rightward swipe does nothing.
						if (this.vInfoClientId == null || this.vInfoClientId == "")
						{
							App.RootPg.setMenuPopupPage(this.SlPopupPage, this.SlPopupShadowPage);
						}
					}
					
					// and reset coordinates
					initialX = finalX = initialY = finalY = 0;
				}
            isActive = false;
		}

		/// <summary>
		/// Exceptions from NextStep are swallowed so that isActive is always cleared and the page
		/// does not lock up.
		/// </summary>
		public void OnButNextStepClicked(object sender, EventArgs e)
		{
			if (this.isActive) return;
			
			this.isActive = true;
			
		    try
		    {
		        NextStep();
		    }
		    catch
		    {
		    }

            this.isActive = false;
		}

		/// <summary>
		/// Same guard and exception handling as the next-step handler, for ReturnStep.
		/// </summary>
		public void OnButReturnStepClicked(object sender, EventArgs e)
		{
			if (this.isActive) return;
			
			this.isActive = true;
			
		    try
		    {
		        ReturnStep();
		    }
		    catch
		    {
		    }

            this.isActive = false;
		}


		/// <summary>
		/// Switches from the intro panel to the capture panel and from the intro header to the item
		/// header.
		/// </summary>
		public void OnButStartScanClicked(object sender, EventArgs e)
		{
			if (this.isActive) return;
			
			this.isActive = true;
			 StackLayoutTakeInstrPhoto.IsVisible = false;
             lblNameInstrHeader.IsVisible = false;
             lblNameHeader.IsVisible = true;
			StackLayoutTakePhoto.IsVisible = true;
			this.isActive = false;
		}

		/// <summary>
		/// Photo items lose their data and both stored keys; form items drop their edited JSON and
		/// data, and the form is rebuilt from the original template.
		/// </summary>
		public void OnButImageClearClicked(object sender, EventArgs e)
		{
			if (this.isActive) return;
			
			this.isActive = true;
			
			
			if (imagePhotoItemCollection[vCurrentImage].typedoc == "0")
			{
				vCurrentContextThumbnail = "";
				vCurrentContext = "";
				
				if (imagePhotoItemCollection[vCurrentImage].typedoc == "0")
				{
					imagePhotoItemCollection[vCurrentImage].context = "";
				}
				
				// Keys are the item index plus a suffix, so stored data belongs to a position in
				// the collection, not to an imageid.
				CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontext", vCurrentContext);
				CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontextsmall", vCurrentContextThumbnail);
				
				ClearCurrentImg();
			}
			else
			{
				this.imagePhotoItemCollection[vCurrentImage].formcontextnew = "";
				this.imagePhotoItemCollection[vCurrentImage].formdatanew = "";
				
				CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoformfilecontext", "");

				// Rebuilding from formcontext puts the template's own values back into the inputs.
				this.parseForm(imagePhotoItemCollection[vCurrentImage].formcontext);
			}
			this.isActive = false;
		}
		
        /// <summary>
        /// Saves the current form first so its edits are in formcontextnew, then scans every item;
        /// errors stop the save, and missing photos ask for confirmation.
        /// </summary>
        public void OnButSavePhotoClicked(object sender, EventArgs e)
		{
			if (this.isActive) return;
			this.isActive = true;

		    if (imagePhotoItemCollection[this.vCurrentImage].typedoc == "1")
		    {
		        saveForm();
		    }
			
			bool firmhave = false;
			bool fhavenot = false;
			string strverify = "";
			
			// firmhave becomes true for any photo with data or any form item; fhavenot becomes
			// true for any photo without data; strverify collects the messages from VerifyForm for
			// each form.
			for (int i = 0; i < imagePhotoItemCollection.Count; i++)
			{
				if (imagePhotoItemCollection[i].typedoc == "0")
				{
					if (imagePhotoItemCollection[i].context != "" && imagePhotoItemCollection[i].context != null)
					{
						firmhave = true;
					}
					else
					{
						fhavenot = true;
					}
				}
				else
				{
					firmhave = true;
					strverify = strverify + VerifyForm(this.imagePhotoItemCollection[i].formcontextnew);
				}
			}
			
		    // Order of checks: nothing to send, then form validation errors, then missing photos.
		    // For example, two photo items with one taken and one valid form lead to the yes/no
		    // prompt.
		    if (!firmhave)
		    {
		        App.RootPg.showAppMessage2(1, LocalesClass.GetMessage("PhotoNotFound"), LocalesClass.GetMessage("ERROR"),
		            LocalesClass.GetMessage("OK"), "", null, this.SlPopupPage, this.SlPopupShadowPage);
		        this.isActive = false;
		        return;
		    }
		    if (strverify != "")
		    {
		        App.RootPg.showAppMessage2(1, strverify, LocalesClass.GetMessage("ERROR"),
		            LocalesClass.GetMessage("OK"), "", null, this.SlPopupPage, this.SlPopupShadowPage);
		        this.isActive = false;
		        return;
		    }
			
			if (fhavenot)
			{
				// StartSaveImage runs as the dialog callback and checks the chosen answer itself,
				// which is why isActive is cleared right below.
				App.RootPg.showAppMessage2(2, LocalesClass.GetMessage("PhotoSaveAtention1") + " ?",
					LocalesClass.GetMessage("PhotoSaveAtention"), LocalesClass.GetMessage("sayYes"),
					LocalesClass.GetMessage("sayNo"), this.StartSaveImage, this.SlPopupPage, this.SlPopupShadowPage);
			}
			else
			{
				StartSaveImageAll();
			}
			this.isActive = false;

			
		}

		/// <summary>
		/// On Android it always sets App.ImageIdToSave, with App.DefaultImageId when no name is
		/// given; elsewhere it sets it only for a given name and returns null without one.
		/// </summary>
		private string SetImageFileName(string fileName = null)
		{
			if (Device.RuntimePlatform == "Android")
			{
				if (fileName != null)
				{
					App.ImageIdToSave = fileName;
				}
				else
				{
					App.ImageIdToSave = App.DefaultImageId;
				}
				return App.ImageIdToSave;
			}
			else
			{
				if (fileName != null)
				{
					App.ImageIdToSave = fileName;
					return fileName;
				}
				else
				{
					return null;
				}
			}
		}

		// запуск получения пакета образов
		public void DoCamera()
		{
			string result = "";
			string errMsg = "";
			string errCode = "";
			
			CurrencyClass.imagePackageLoad(imagePhotoItemCollection, 
							this.vInfoClientId, 
							out result, 
							out errMsg,
							out errCode);
			
			App.RootPg.SetRequestResult(result);
			if (result != "OK")
			{
				App.RootPg.SetWaitPageError(errMsg + errCode);
			}
		}

		// пакет образов получен успешно
		public void DoCameraOk()
		{
			StackLayoutTakeInstrPhoto.IsVisible = false;
		    if (imagePhotoItemCollection.Count > 0)
		    {
				vCurrentImage = 0;
				loadCurrentImageId();
				SetCurrentImageId();
				
		        lblHelpInstruction.IsVisible = true;
		        btnStartImageScan.IsVisible = true;
				
                lblNameInstrHeader.IsVisible = true;
                lblHelpImageNoData.IsVisible = false;
				
				// With a single item there is no next step, so slot 5 (PhotoSave in the caption
				// order) is shown at once.
				if (imagePhotoItemCollection.Count == 1)
				{
					slNextStep.setVisibleToLabel(1, false, 0, false, 0, false, 0, false, 5, true);
				}
				
		    }
		    else
		    {
		        lblHelpInstruction.IsVisible = false;
                btnStartImageScan.IsVisible = false;
                lblHelpImageNoData.IsVisible = true;
            }
            StackLayoutTakeInstrPhoto.IsVisible = true;
        }

	    /// <summary>
	    /// Persists both base64 strings for the current index, sets the item's context to the
	    /// marker "YES" when a thumbnail exists, and toggles the placeholder and slot 2.
	    /// </summary>
	    public void saveCurrentContext()
		{
			// The item only carries the "YES" marker; the image data itself stays in app
			// properties.
			imagePhotoItemCollection[vCurrentImage].context="";
			// сбрасываем всё
			CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontext", "");
			CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontextsmall", "");
			// заполняем
			CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontext", vCurrentContext);
			CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontextsmall", vCurrentContextThumbnail);
			
			if (vCurrentContextThumbnail != "" && vCurrentContextThumbnail != null)
			{
				imagePhotoItemCollection[vCurrentImage].context="YES";
			}
			
			// An empty thumbnail hides slot 2 and shows the placeholder; a filled one does the
			// reverse.
			if (vCurrentContextThumbnail == "")
			{
				 slNextStep.setVisibleToLabel(0, false, 2, false, 0, false, 0, false, 0, false);
				 StackNeedImage.IsVisible = true;
			}
			else
			{
				StackNeedImage.IsVisible = false;
				slNextStep.setVisibleToLabel(0, false, 2, true, 0, false, 0, false, 0, false);
			}
		}

		/// <summary>
		/// Resets both contexts and then branches on typedoc; photo items restore stored base64
		/// when their context marker is set, and form items show their edited JSON or the template.
		/// </summary>
		public void loadCurrentImageId()
		{
			vCurrentImageId = imagePhotoItemCollection[vCurrentImage].imageid;
			vCurrentNameHeader = imagePhotoItemCollection[vCurrentImage].nameheader;
			vCurrentInstruction = imagePhotoItemCollection[vCurrentImage].instruction;
			vCurrentContextThumbnail = "";
			vCurrentContext = "";
			
			if (imagePhotoItemCollection[vCurrentImage].typedoc == "0")
			{
				StackLayoutSelectedForm.IsVisible = false;
				StackLayoutSelectedImage.IsVisible = true;
			
				if (imagePhotoItemCollection[vCurrentImage].context != "" && imagePhotoItemCollection[vCurrentImage].context != null)
				{
					vCurrentContextThumbnail = CommUtilsClass.GetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontextsmall");
					vCurrentContext = CommUtilsClass.GetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontext");
				}
				else
				{
					// With no marker, empty strings are written to both keys so that the stored
					// data at this index matches the empty state.
					CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontextsmall", vCurrentContextThumbnail);
					CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoimagefilecontext", vCurrentContext);
				}
				img.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(vCurrentContextThumbnail)));
				
				if (vCurrentContextThumbnail == "")
				{
					 slNextStep.setVisibleToLabel(0, false, 2, false, 0, false, 0, false, 0, false);
					 StackNeedImage.IsVisible = true;
				}
				else
				{
					StackNeedImage.IsVisible = false;
					slNextStep.setVisibleToLabel(0, false, 2, true, 0, false, 0, false, 0, false);
				}
				// Slot 3 is shown for every photo item; the form branch below hides it and shows
				// slot 2.
				slNextStep.setVisibleToLabel(0, false, 0, false, 3, true, 0, false, 0, false);
			}
			else
			{
				StackLayoutSelectedImage.IsVisible = false;
				StackLayoutSelectedForm.IsVisible = true;
				
				slNextStep.setVisibleToLabel(0, false, 2, true, 3, false, 0, false, 0, false);
				
				// An edited version from saveForm wins over the original template.
				if (imagePhotoItemCollection[vCurrentImage].formcontextnew != "" && imagePhotoItemCollection[vCurrentImage].formcontextnew != null)
				{
					this.parseForm(imagePhotoItemCollection[vCurrentImage].formcontextnew);
				}
				else
				{
					this.parseForm(imagePhotoItemCollection[vCurrentImage].formcontext);
				}
			}
		}

		/// <summary>
		/// The header and instruction stacks are hidden while their text changes and then shown
		/// again.
		/// </summary>
		public void SetCurrentImageId()
		{
			StackLayoutInstruction.IsVisible = false;
			StackLayoutNameHeader.IsVisible = false;
			lblNameHeader.Text = vCurrentNameHeader;
			lblInstruction.Text = vCurrentInstruction;
			StackLayoutNameHeader.IsVisible = true;
			StackLayoutInstruction.IsVisible = true;
		}
		
		/// <summary>
		/// Moves forward only when a next item exists; a form is saved before leaving, and on
		/// reaching the last index slot 4 is hidden and slot 5 shown. Example: with 3 items, moving
		/// from index 1 to 2 shows slot 5.
		/// </summary>
		public void NextStep()
		{
		    if (vCurrentImage < imagePhotoItemCollection.Count - 1)
		    {
		        if (imagePhotoItemCollection[vCurrentImage].typedoc == "1")
		        {
		            saveForm();
		        }
		        ClearCurrentImg();
		        slNextStep.setVisibleToLabel(1, true, 0, false, 0, false, 0, false, 0, false);
		        vCurrentImage++;
		        if (vCurrentImage == imagePhotoItemCollection.Count - 1)
		        {
		            slNextStep.setVisibleToLabel(0, false, 0, false, 0, false, 4, false, 5, true);
		        }
		        else
		        {
		            slNextStep.setVisibleToLabel(0, false, 0, false, 0, false, 4, true, 5, false);
		        }
		        loadCurrentImageId();
		        SetCurrentImageId();
		    }
		}
		
		/// <summary>
		/// Mirror of NextStep: moves back only from index 1 or higher, shows slot 4 again, and
		/// hides slot 1 on arriving at index 0.
		/// </summary>
		public void ReturnStep()
		{
		    if (vCurrentImage > 0)
		    {
		        if (imagePhotoItemCollection[vCurrentImage].typedoc == "1")
		        {
		            saveForm();
		        }
		        ClearCurrentImg();
		        slNextStep.setVisibleToLabel(0, false, 0, false, 0, false, 4, true, 5, false);
		        vCurrentImage--;
		        if (vCurrentImage == 0)
		        {
		            slNextStep.setVisibleToLabel(1, false, 0, false, 0, false, 0, false, 0, false);
		        }
		        else
		        {
		            slNextStep.setVisibleToLabel(1, true, 0, false, 0, false, 0, false, 0, false);
		        }
		        loadCurrentImageId();
		        SetCurrentImageId();
		    }
		}

		/// <summary>
		/// Sets an empty stream as the image source and hides and shows SlImage around it, then
		/// shows the placeholder; loadCurrentImageId sets the final state for the newly shown item.
		/// </summary>
		public void ClearCurrentImg()
		{
			SlImage.IsVisible = false;
			img.Source = ImageSource.FromStream(() => new MemoryStream(new byte[0]));
			System.GC.Collect();
            SlImage.IsVisible = true;
			
			slNextStep.setVisibleToLabel(0, false, 2, false, 0, false, 0, false, 0, false);
			StackNeedImage.IsVisible = true;
		}

		// начинаем сохранение данных
	    public async void StartSaveImage()
	    {
		    // Runs as the confirmation callback and goes on only when DialogModalResult is 0; any
		    // other value clears isActive and stops.
		    if (App.RootPg.DialogModalResult != 0)
		    {
				this.isActive = false;
				return;
		    }
		    this.isActive = true;
		    // Runs saveImageTo under the wait popup with saveImageToOk and saveImageToError as the
		    // outcome callbacks, and then checks for an ended session.
		    await
		        App.RootPg.showWaitAsync2(saveImageTo, saveImageToOk, saveImageToError, this.SlPopupPage,
		            this.SlPopupShadowPage);
		    this.isActive = false;
		    await App.RootPg.ReturnToLoginPageIfSessionEnded();
	    }

	    /// <summary>
	    /// Same save path without the dialog check, used when every photo item has data.
	    /// </summary>
	    public async void StartSaveImageAll()
	    {
		    this.isActive = true;
		    await
		        App.RootPg.showWaitAsync2(saveImageTo, saveImageToOk, saveImageToError, this.SlPopupPage,
		            this.SlPopupShadowPage);
		    this.isActive = false;
		    await App.RootPg.ReturnToLoginPageIfSessionEnded();
	    }

	    /// <summary>
	    /// Sends the whole collection for the client; the result code goes to App.RootPg, and on
	    /// failure the message is stored for saveImageToError.
	    /// </summary>
	    public void saveImageTo()
		{
			string result = "";
			string errMsg = "";
			string errCode = "";
			
			// сохраняем образы
			CurrencyClass.ImageDocumentSave(imagePhotoItemCollection,
							this.vInfoClientId, 
							out result, 
							out errMsg,
							out errCode);
			
			// запоминаем код успеха
			App.RootPg.SetRequestResult(result);
			
			// если неудача, сохраняем сообщение об ошибке
			if (result != "OK")
			{
				vImageError = errMsg + errCode;;
			}
		}

	    /// <summary>
	    /// Rebuilds the form inputs from JSON of the form {form, title, fields:[{type, required,
	    /// name, prompt, value, placeholder, variants}]}, and does nothing when VerifyJSON rejects
	    /// the text.
	    /// </summary>
	    public void parseForm(string formText)
	    {
		    if (CommUtilsClass.VerifyJSON(formText))
		    {
				StackLayoutContextForm.Children.Clear();
				
				int fcount;
				string form;
				string title;
				string fltype;
				string flrequired;
				string flname;
				string flprompt;
				string flplaceholder;
				string flvalue;
				JArray ja = null;
				JArray fja = null;
				
				JObject jsonform = JObject.Parse(formText);
				
				form = (string)jsonform["form"];
				title = (string)jsonform["title"];

				// A missing or non-array fields entry gives zero fields, so the form ends up
				// empty.
				try
				{
					ja = (JArray)jsonform["fields"];
					fcount = ja.Count;
				}
				catch
				{
					fcount = 0;
					ja = null;
				}
				


				for (int i = 0; i < fcount; i++)
				{
					var word = ja[i];
					fltype = (string)word["type"];
					flrequired = (string)word["required"];
					flname = (string)word["name"];
					flprompt = (string)word["prompt"];
					flplaceholder = "";
					
					flvalue = (string)word["value"];
					fja = null;
					
					// variants are read only for SELECT and placeholder only for TEXT and
					// TEXTAREA; other types keep an empty placeholder.
					if (fltype == "SELECT")
					{
						fja = (JArray)word["variants"];
					}
					
					if (fltype == "TEXT" || fltype == "TEXTAREA")
					{
						flplaceholder = (string)word["placeholder"];
					}

				    switch (fltype)
				    {
				        case "LABEL":
				        {
				            var finput = new FormInputLabelView();
				            finput.ElementName = flname;
				            finput.ElementPrompt = flprompt;
				            finput.IsRequired = flrequired;
				            finput.SetValue(flvalue);
				            StackLayoutContextForm.Children.Add(finput);
				        }
				            break;
				        case "TEXT":
				        {
				            var finput = new FormInputTextView();
				            finput.ElementName = flname;
				            finput.ElementPrompt = flprompt;
				            finput.ElementPlaceholder = flplaceholder;
				            finput.IsRequired = flrequired;
				            finput.SetValue(flvalue);
				            StackLayoutContextForm.Children.Add(finput);
				        }
				            break;
				        case "TEXTAREA":
				        {
				            var finput = new FormInputTextAreaView();
				            finput.ElementName = flname;
				            finput.ElementPrompt = flprompt;
				            finput.ElementPlaceholder = flplaceholder;
				            finput.IsRequired = flrequired;
				            StackLayoutContextForm.Children.Add(finput);
				            finput.SetValue(flvalue);
				        }
				            break;
				        case "DATE":
				        {
				            var finput = new FormInputDateView();
				            finput.ElementName = flname;
				            finput.ElementPrompt = flprompt;
				            finput.IsRequired = flrequired;
				            finput.SetValue(flvalue);
				            StackLayoutContextForm.Children.Add(finput);
				        }
				            break;
				        case "CHECK":
				        {
				            var finput = new FormInputCheckView();
				            finput.ElementName = flname;
				            finput.ElementPrompt = flprompt;
				            finput.IsRequired = flrequired;
				            finput.SetValue(flvalue);
				            StackLayoutContextForm.Children.Add(finput);
				        }
				            break;
				        case "SELECT":
				        {
				            var finput = new FormInputSelectView();
				            finput.ElementName = flname;
				            finput.ElementPrompt = flprompt;
				            finput.IsRequired = flrequired;
				            // Options are filled before the value is set, so they exist when the
				            // value is applied.
				            finput.FillData(fja);
				            finput.SetValue(flvalue);
				            StackLayoutContextForm.Children.Add(finput);
				        }
				            break;
				        // An unknown type ends the build at that point: for fields TEXT, X, DATE
				        // only the TEXT input is added.
				        default:
				            return;
				    }
				}
				

			}
		}

	    /// <summary>
	    /// Rebuilds the current item's JSON from the template formcontext with each input's value,
	    /// builds "data name=value" lines ending with "data Template=form", and stores both on the
	    /// item and as windows-1251 base64 in app properties.
	    /// </summary>
	    public void saveForm()
	    {
		    string formdata = "";
		    string formnew = "";
		    if (CommUtilsClass.VerifyJSON(imagePhotoItemCollection[vCurrentImage].formcontext))
		    {
			    JObject fm = JObject.Parse(imagePhotoItemCollection[vCurrentImage].formcontext);
			
			    string fname = (string) fm["form"];

			    JArray ja = null;
			    ja = (JArray) fm["fields"];
			    int i = 0;

			    // Children are matched to fields by position, so the inputs must be in the same
			    // order as the JSON fields array.
			    foreach (View fi in StackLayoutContextForm.Children)
			    {
				    // The switch goes by the runtime type name; for any other view type the value
				    // stays empty and an empty value is still written at that position.
				    string fitype = fi.GetType().Name;
				    string fliname = "";
				    string fliva = "";
				    switch (fitype)
				    {
					    case ("FormInputLabelView"):
						    fliname = ((FormInputLabelView) fi).ElementName;
						    fliva = ((FormInputLabelView) fi).GetValue();
						    // Each line is "data " + name + "=" + value, for example "data
						    // Amount=100\n".
						    formdata = formdata + "data " + fliname + "=" + fliva + "\n";
						    break;
					    case ("FormInputTextView"):
						    fliname = ((FormInputTextView) fi).ElementName;
						    fliva = ((FormInputTextView) fi).GetValue();
						    formdata = formdata + "data " + fliname + "=" + fliva + "\n";
						    break;
					    case ("FormInputTextAreaView"):
						    fliname = ((FormInputTextAreaView) fi).ElementName;
						    fliva = ((FormInputTextAreaView) fi).GetValue();
						    formdata = formdata + "data " + fliname + "=" + fliva + "\n";
						    break;
					    case ("FormInputDateView"):
						    fliname = ((FormInputDateView) fi).ElementName;
						    fliva = ((FormInputDateView) fi).GetValue();
						    formdata = formdata + "data " + fliname + "=" + fliva + "\n";
						    break;
					    case ("FormInputCheckView"):
						    fliname = ((FormInputCheckView) fi).ElementName;
						    fliva = ((FormInputCheckView) fi).GetValue();
						    formdata = formdata + "data " + fliname + "=" + fliva + "\n";
						    break;
					    case ("FormInputSelectView"):
						    fliname = ((FormInputSelectView) fi).ElementName;
						    fliva = ((FormInputSelectView) fi).GetValue();
						    formdata = formdata + "data " + fliname + "=" + fliva + "\n";
						    break;
				    }

				    ja[i]["value"] = fliva;
					i = i + 1;
			    }

			    formnew = fm.ToString();
			    formdata = formdata + "data Template=" + fname + "\n";
		    }
			// When the template fails VerifyJSON, both new fields become empty and the stored
			// property holds the base64 of an empty byte array.
			imagePhotoItemCollection[vCurrentImage].formdatanew=formdata;
			imagePhotoItemCollection[vCurrentImage].formcontextnew=formnew;
			string sourceData = formdata;

			Encoding sourceE = Encoding.UTF8;
			// The data text is re-encoded from UTF-8 to windows-1251 before base64, so characters
			// missing from that code page do not survive.
			Encoding targetE = Encoding.GetEncoding("windows-1251");
			byte[] byteData = sourceE.GetBytes(sourceData);
			byteData = Encoding.Convert(sourceE, targetE, byteData);
			
			CommUtilsClass.SetAppProperty(vCurrentImage.ToString() + "_raldavoformfilecontext", Convert.ToBase64String(byteData));
			
		}

	    /// <summary>
	    /// Returns "" when the text fails VerifyJSON or every required field is filled; otherwise
	    /// the PhotoNotReq message followed by one prompt per line. Example: two empty required
	    /// TEXT fields with prompts A and B give the message, "A\n" and "B\n".
	    /// </summary>
	    public string VerifyForm(string formText)
	    {
		    string result = "";
		    if (CommUtilsClass.VerifyJSON(formText))
		    {
				int fcount;
				string form;
				string title;
				string fltype;
				string flrequired;
				string flname;
				string flprompt;
				string flvalue;
				JArray ja = null;
				
				JObject jsonform = JObject.Parse(formText);
				
				form = (string)jsonform["form"];
				title = (string)jsonform["title"];

				try
				{
					ja = (JArray)jsonform["fields"];
					fcount = ja.Count;
				}
				catch
				{
					fcount = 0;
					ja = null;
				}
				

				for (int i = 0; i < fcount; i++)
				{
					var word = ja[i];
					fltype = (string)word["type"];
					flrequired = (string)word["required"];
					flname = (string)word["name"];
					flprompt = (string)word["prompt"];
					
					flvalue = (string)word["value"];

				    switch (fltype)
				    {
				        case ("LABEL"):
				            break;
				        case ("TEXT"):
				        {
				            // required must be the string "1"; an empty value counts as missing
				            // for TEXT, TEXTAREA, DATE and SELECT.
				            if (flrequired == "1" && flvalue == "")
				            {
				                result = result + flprompt + "\n";
				            }
				        }
				            break;
				        case ("TEXTAREA"):
				        {
				            if (flrequired == "1" && flvalue == "")
				            {
				                result = result + flprompt + "\n";
				            }
				        }
				            break;
				        case ("DATE"):
				        {
				            if (flrequired == "1" && flvalue == "")
				            {
				                result = result + flprompt + "\n";
				            }
				        }
				            break;
				        case ("CHECK"):
				        {
				            // For CHECK the value "0" counts as missing.
				            if (flrequired == "1" && flvalue == "0")
				            {
				                result = result + flprompt + "\n";
				            }
				        }
				            break;
				        case ("SELECT"):
				        {
				            if (flrequired == "1" && flvalue == "")
				            {
				                result = result + flprompt + "\n";
				            }
				        }
				            break;
				    }
				}
				



			}

			if (result != "")
			{
				result = LocalesClass.GetMessage("PhotoNotReq") + "\n" + result;
			}
			
			return result;
		}

	    /// <summary>
	    /// Shows the success message and closes the page through FinishClosePage after OK.
	    /// </summary>
	    public void saveImageToOk()
	    {
		    App.RootPg.showAppMessage2(0, LocalesClass.GetMessage("SuccessMove"), App.successheader,
		        LocalesClass.GetMessage("OK"), "", FinishClosePage, this.SlPopupPage, this.SlPopupShadowPage);
	    }

	    /// <summary>
	    /// Shows the stored error text; the page is closed after OK here as well.
	    /// </summary>
	    public void saveImageToError()
	    {
		    App.RootPg.showAppMessage2(1, vImageError, LocalesClass.GetMessage("ERROR"),
		        LocalesClass.GetMessage("OK"), "", FinishClosePage, this.SlPopupPage, this.SlPopupShadowPage);
	    }

        
        // закрытие страницы
        public void FinishClosePage()
        {
            Navigation.RemovePage(this);
        }

	    /// <summary>
	    /// Starts the client info request; its out results are discarded.
	    /// </summary>
	    private void DoClientInfo()
	    {
		    string result = "";
		    string errMsg = "";
		    string errCode = "";

		    ClientInfoClass.ClientIfnoStart(out result,
		        out errMsg,
		        out errCode);
	    }

	    /// <summary>
	    /// Same steps as the ImageSelected handler in the constructor: base64 the thumbnail and
	    /// image, show the thumbnail, persist both and bring back the bar.
	    /// </summary>
	    private void OnImageSelected(byte[] argsThumbnail, byte[] args)
	    {
		    Device.BeginInvokeOnMainThread(() => 
		    {
				System.GC.Collect();
						
				vCurrentContextThumbnail = Convert.ToBase64String(argsThumbnail);
				img.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(vCurrentContextThumbnail)));
		
				vCurrentContext = Convert.ToBase64String(args);
				saveCurrentContext();

				System.GC.Collect();

				slNextStep.IsVisible = true;
			});
	    }

	    /// <summary>
	    /// Same as the ImageShowButtons handler in the constructor.
	    /// </summary>
	    private void OnImageShowButtons(byte[] args)
	    {
		    Device.BeginInvokeOnMainThread(() => slNextStep.IsVisible = true);
	    }
    }
}
