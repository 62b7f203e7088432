/*
 * Application class that holds app-wide state in static fields: page instances, screen size and
 * scale values, the client address, request and message texts, and the popup stacks. The
 * constructor sets the Xamarin.Forms experimental flags and picks the locale. It then installs the
 * root page as MainPage and blocks until its theme loads. Finally it creates the login and start
 * pages before the root page builds its start navigation page.
 */
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Plugin.Fingerprint;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalroNo;

using static DalroNo.CommUtilsClass;
using static ValsaTo.RootPage;
using static System.Math;


namespace ValsaTo
{
  [XamlCompilation( XamlCompilationOptions.Compile )]
  public partial class App : Application
  {

    public static ContentPage CurrentPage = null;
    public static LoginPage LoginPg = null;
    public static StartPage StartPg = null;
    public static CameraPage CameraPg = null;
    /// <summary>
    /// Created when the class is initialized, so it already exists when the constructor assigns it
    /// to MainPage.
    /// </summary>
    public static RootPage RootPg = new RootPage();

    public static int screenWidth = 0;
    public static int screenHeight = 0;

    public static int screenWidthReal = 0;
    public static int screenHeightReal = 0;

    /// <summary>
    /// These ratios start at 1 and the screen sizes above start at 0 until other code sets them.
    /// </summary>
    public static double screenD2X = 1;
    public static double screenD2Y = 1;
    public static double screenD2YN = 1;

    public static double screenD2XR = 1;
    public static double screenD2YR = 1;
    public static double screenD2YNR = 1;

    public static double DisplayMetricsDensity = 0;
    public static double DisplayMetricsYdpi = 0;
    public static double DisplayMetricsXdpi = 0;

    public static double heightScale = 1.0;
    public static double fontScale   = 1.0;

    public static bool isBackPressedOnLogin = false;

    public static string ClientAddressId = "";
    public static string ClientAddressText = "";

    public static string requestresult = "";
    public static string errortext = "";                                // текст ошибки
    public static string errorheader = "";                              // заголовок ошибки
    public static string successtext = "";                              // текст успешности выполнения
    public static string successheader = "";                            // заголовок успешности выполнения
    public static string DefaultImageId = "default_image";              // идентификатор изображения по-умолчанию
    public static string ImageIdToSave = null;                          // идентификатор изображения, сьемка которого была открыта
    public static string GooglePushToken = "*";                         // Google Push - Token идентификатор       

    public App()
    {

      InitializeComponent();
      Device.SetFlags( new string[] { "Markup_Experimental", "CarouselView_Experimental", "IndicatorView_Experimental" } );

      string sLocale = CommUtilsClass.GetAppProperty( "locale" );
      // A missing property (null) or an empty one falls back to "RU", so ConfigClass.locale is
      // never set to null or to an empty string.
      if( sLocale == "" | sLocale == null ) sLocale = "RU";
      ConfigClass.locale = sLocale;

      // RootPg - корневой 
      MainPage = RootPg;

      // Wait() blocks the constructor until the theme task finishes, so the pages below are only
      // created after the theme has loaded.
      RootPg.loadMainTheme().Wait();

      // Runs before CreateStartNavigationPage, so LoginPg and StartPg are already set when the
      // start navigation page is built.
      CreateSomePages();
      RootPg.CreateStartNavigationPage();

    }

    // определение some pages
    protected void CreateSomePages()
    {
      LoginPg = new LoginPage();
      StartPg = new StartPage();
    }

    // handle when your app starts
    protected override void OnStart()
    {
    }

    // в режиме энергопотребления
    protected override void OnSleep()
    {
    }

    // после пробуждения
    protected override void OnResume()
    {
    }

    // устанавливает адрес клиента
    public static void SetClientAddress( string AddressId, string AddressText )
    {
      ClientAddressId = AddressId;
      ClientAddressText = AddressText;
    }

    // очищает адрес клиента
    public static void ClearClientAddress()
    {
      ClientAddressId = "";
      ClientAddressText = "";
    }

    /// <summary>
    /// Returns the values last passed to SetClientAddress, or two empty strings if the address was
    /// never set or was cleared.
    /// </summary>
    public static void GetClientAddress( out string AddressId, out string AddressText )
    {
      AddressId = ClientAddressId;
      AddressText = ClientAddressText;
    }

    // для общего стека всплывающих окон
    public static StackLayout slPopup;
    public static StackLayout slShadow;
    /// <summary>
    /// Stores references to the given layouts, not copies, so every page that reads slPopup and
    /// slShadow shares the same pair.
    /// </summary>
    public static void SetPopupStack( StackLayout slPop, StackLayout slSha )
    {
      slPopup = slPop;
      slShadow = slSha;
    }

  }

}
