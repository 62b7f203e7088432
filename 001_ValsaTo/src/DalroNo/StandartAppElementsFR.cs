/*
 * Defines preconfigured Xamarin.Forms views whose constructors fix layout options, sizes and
 * colors, so pages can build common elements in one call. Colors come from PrgConstants lookups by
 * string key, and sizes come from its GetReal... conversions of string values. Several types
 * attach a single-tap TapGestureRecognizer only when an EventHandler is passed. The three popup
 * layouts start hidden, so the caller must set IsVisible to show them. The two button types are
 * Frames that build their inner content through CreatorClass helpers.
 */
using System;
using Xamarin.Forms;

namespace DalroNo
{
  /// <summary>
  /// Full-screen layout that starts hidden; its background color comes from the wait-page gradient
  /// lookup in PrgConstants.
  /// </summary>
  public class StandartMainPageSlPopWait : StackLayout
  {
    #region Создание основного окна ожидания
    public StandartMainPageSlPopWait()
      {
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.FillAndExpand;
      Padding = 0;
      Margin = 0;
      Spacing = 0;
      IsVisible = false;
      BackgroundColor = PrgConstants.GetColorGradientHexWaitPage(2);
      }
    #endregion
  }
  /// <summary>
  /// Full-screen layout that starts hidden with a transparent background; its constructor sets the
  /// same values as StandartMainPageSlPopup.
  /// </summary>
  public class StandartMainPageSlPopShadow : StackLayout
  {
    #region Создание основного окна полупрозрачного фона.
    public StandartMainPageSlPopShadow()
      {
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.FillAndExpand;
      Padding = 0;
      Margin = 0;
      Spacing = 0;
      IsVisible = false;
      BackgroundColor = Color.Transparent;
      }
    #endregion
  }
  public class StandartMainPageSlPopup : StackLayout
  {
    #region Создание основного окна ввода
    public StandartMainPageSlPopup()
      {
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.FillAndExpand;
      Padding = 0;
      Margin = 0;
      Spacing = 0;
      IsVisible = false;
      BackgroundColor = Color.Transparent;
      }
    #endregion
  }
  /// <summary>
  /// Header strip 30 units high, shown only when running on iOS and hidden on every other platform.
  /// </summary>
  public class StandartMainEmptyHeader : StackLayout
  {
    #region Создание основного окна header
    public StandartMainEmptyHeader()
      {
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.Start;
      HeightRequest = 30;
      BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"));
      IsVisible = (Device.RuntimePlatform == Device.iOS);
      }
    #endregion
  }
  public class StandartListStack : StackLayout
  {
    #region Constructors

    /// <summary>
    /// When ev is null the stack gets no tap handler, but it still gets the rounded-corner effect.
    /// </summary>
    public StandartListStack(EventHandler ev = null)
    {
      Margin = 0;
      Padding = 0;
      BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background"));
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.FillAndExpand;
      if (ev != null)
      {
        TapGestureRecognizer tapIm = new TapGestureRecognizer();
        tapIm.NumberOfTapsRequired = 1;
        tapIm.Tapped += ev;
        GestureRecognizers.Add(tapIm);
      }
      // The effect is looked up by its registered name, and the radius of 8 is then set through
      // the effect's attached property on this view.
      Effects.Add(Effect.Resolve("Raldavo.RoundCornersEffect"));
      effects.RoundCornersEffect.SetCornerRadius(this, 8);
    }

    #endregion
  }
  public class StandartList : ListView
  {
    /// <summary>
    /// When vColor is null the background falls back to the List_Background key; otherwise vColor
    /// is itself used as a lookup key, not as a hex value.
    /// </summary>
    public StandartList(String vHeight,String vColor,String vsColor)
      {
      VerticalOptions = LayoutOptions.FillAndExpand;
      SeparatorVisibility = SeparatorVisibility.None;
      SeparatorColor = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_1"));
      if (vColor != null) BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect(vColor));
      else BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("List_Background"));
      // The converted height is cast to Int32, which drops the fraction, so a value of 44.7
      // becomes a row height of 44.
      RowHeight = (Int32)PrgConstants.GetRealHeightLayoutSize(vHeight);
    }
  }
  public class StandartScrollView : ScrollView
  {
    public StandartScrollView()
    {
      VerticalOptions = LayoutOptions.FillAndExpand;
      HorizontalOptions = LayoutOptions.FillAndExpand;
      IsClippedToBounds = true;
    }
  }
  public class StandartImage : Image
  {
    /// <summary>
    /// Defaults to -1 and is always overwritten by the constructor's tbNumber.
    /// </summary>
    public int TabNumberElement = -1;
    public StandartImage(string imSource, int tbNumber, EventHandler ev = null)
    {
      TabNumberElement = tbNumber;
      HorizontalOptions = LayoutOptions.FillAndExpand;
      VerticalOptions = LayoutOptions.FillAndExpand;
      Aspect = Aspect.AspectFit;
      // A null imSource leaves the image without a source; a non-null one is loaded as an embedded
      // resource.
      if (imSource != null) Source = ImageSource.FromResource(imSource);
      if (ev != null)
      {
        TapGestureRecognizer tapIm = new TapGestureRecognizer();
        tapIm.NumberOfTapsRequired = 1;
        tapIm.Tapped += ev;
        GestureRecognizers.Add(tapIm);
      }
    }
  }
  public class StandartActiveButton : Frame
  {
    // XAML creates the button empty; setStandartActiveButton fills it later.
    public StandartActiveButton()
    {
    }
    public StandartActiveButton(String btText, String btFontText, EventHandler ev = null, String btHeight = null, String btWidth = null, String btContext = null, String btcommandParam = null, String outMenu = null)
    {
      Init(btText, btFontText, ev, btHeight, btWidth, btContext, btcommandParam, outMenu);
    }
    /// <summary>
    /// Passes "60" as the font text and leaves every optional argument null, so the button gets the
    /// default action colors and corner radius 5.
    /// </summary>
    public void setStandartActiveButton(EventHandler ev, String btText)
    {
      Init(btText, "60", ev);
    }
    private void Init(String btText, String btFontText, EventHandler ev = null, String btHeight = null, String btWidth = null, String btContext = null, String btcommandParam = null, String outMenu = null)
    {
      BackgroundColor = Color.Transparent;
      String vColor = "ButtonActiveAction_Background";
      String vTextColor = "ButtonActiveAction_Text";
      Int32 vRadius = 0;
      // Only whether outMenu is null matters here: any non-null value switches to navigation-panel
      // colors and radius 28.
      if (outMenu != null)
      {
        vColor = "NavigatePanel_Background";
        vTextColor = "NavigatePanel_Icon";
        vRadius = 28;
      }
      // In the default case the Frame gets radius 5 while the inner material stack gets vRadius,
      // which is 0.
      if (outMenu == null) CornerRadius = 5;
      else CornerRadius = vRadius;
      Margin = 0;
      Padding = 10;
      HorizontalOptions = LayoutOptions.FillAndExpand;
      HasShadow = false;//выключить тень для кнопки
      if (btHeight != null) HeightRequest = PrgConstants.GetRealHeightLayoutSize(btHeight);
      if (btWidth != null) WidthRequest = PrgConstants.GetRealWidthSize(btWidth);
      if (ev != null)
      {
        TapGestureRecognizer tapIm = new TapGestureRecognizer();
        tapIm.NumberOfTapsRequired = 1;
        tapIm.Tapped += ev;
        // The command parameter is only set when ev is non-null; with no handler, btcommandParam
        // is ignored at this point.
        if (btcommandParam != null)
        {
          // A value containing "*" becomes a literal parameter with the asterisks stripped, so
          // "*Save*" yields "Save"; any other value is treated as a binding path.
          if (btcommandParam.IndexOf("*") >= 0) tapIm.CommandParameter = btcommandParam.Replace("*", "");
          else tapIm.SetBinding(TapGestureRecognizer.CommandParameterProperty, btcommandParam);
        }
        GestureRecognizers.Add(tapIm);
      }
      // The label sits between two 10-unit spacers and also receives ev and btcommandParam, so
      // CreatorLabel can wire its own handling.
      StackLayout slMeBut = new StackLayout { Children = { new StackLayout { HeightRequest = 10},
              CreatorClass.CreatorLabel(new Label { }, "HFE,VFE,VTC,HTC,LBW", vTextColor, btFontText, null, btContext, btText, btcommandParam, ev, null),
              new StackLayout {HeightRequest = 10} } };
      StackLayout slMOnly = CreatorClass.CreatorMaterialStack(slMeBut, vColor, null,vRadius);
      Content = slMOnly;
    }
  }
  public class StandartRoundButton : Frame
  {
    #region Private fields

    private Label slLabel;
    private Color vColorDark;

    #endregion
    public StandartRoundButton(String btText, String btFontText, String btStyle = null, EventHandler ev = null, String outMenu = null)
    {
      BackgroundColor = Color.Transparent;
      // A non-null outMenu selects the two-argument gradient lookup for the dark rim color.
      if (outMenu == null) vColorDark = PrgConstants.GetColorGradientHexRange(1);
      else vColorDark = PrgConstants.GetColorGradientHexRange(1,1);
      slLabel = CreatorClass.CreatorLabel(new Label { Text = btText }, "HC,VC,HTC,VTC", "NavigatePanel_Icon", btFontText, btStyle, null, null, null,null,null);
      HeightRequest = 68;
      WidthRequest = 62;
      CornerRadius = 31;
      HasShadow = false;
      HorizontalOptions = LayoutOptions.Start;
      VerticalOptions = LayoutOptions.Start;
      Padding = 0;
      Margin = 0;
      Grid gr1 = new Grid { Margin = 0, Padding = 0 };
      Grid gr1B = CreatorClass.CreatorGrid(gr1, null, "*", "*");
      // fTst1 is the dark backing circle at 66x62, and fTst2 is the 60x60 front circle in the
      // panel color that holds the label.
      Frame fTst1 = new Frame { Padding = 0, Margin = 0, HasShadow = false, HeightRequest = 66, WidthRequest = 62, CornerRadius = 31, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = vColorDark };
      Frame fTst2 = new Frame { Padding = 0, Margin = 0, HasShadow = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("NavigatePanel_Background")), HeightRequest = 60, WidthRequest = 60, CornerRadius = 30, Content = slLabel };
      if (ev != null)
      {
        TapGestureRecognizer tapIm = new TapGestureRecognizer();
        tapIm.NumberOfTapsRequired = 1;
        tapIm.Tapped += ev;
        // The same recognizer goes on both the label and the Frame, so a tap on either one raises
        // ev.
        slLabel.GestureRecognizers.Add(tapIm);
        GestureRecognizers.Add(tapIm);
      }
      // Both frames share cell (0,0); fTst2 is added later, so it draws over fTst1 and leaves the
      // dark frame showing around its edge.
      gr1B.Children.Add(fTst1, 0, 0);
      gr1B.Children.Add(fTst2, 0, 0);
      Content = gr1B;
    }
  }
}
