/*
 * Resolves UI values that depend on the theme and the screen: five color palettes keyed by element
 * name, emblem images, translucent gradient colors and device-scaled sizes. Choices follow the
 * string theme code in App.RootPg.MainThemeApp and Xamarin.Forms Device.RuntimePlatform. The XAML
 * markup extensions at the end wrap these static methods, so a page's attributes call them while
 * its XAML is loaded. Values already handed out do not change when the theme or scale factors
 * change later. Sizes are integer strings multiplied by scale factors held on App, so App.RootPg
 * and those factors must hold their intended values before any page using these extensions is
 * built. Palette lookups return the key itself when it is absent, which lets a literal hex string
 * pass through unchanged.
 */
using ValsaTo;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalroNo
{
    /// <summary>
    /// Получение констант
    /// </summary>
    internal static class PrgConstants
    {
        // Message kinds of RootPage.showAppMessage2 (0 = MessageInfoView, 1 = ErrorView).
        public const int MessageInfomation = 0;
        public const int MessageError = 1;

        #region Цвета
        public static string GetStringUpperStart(string msgKey)
        {
            // Capitalizes the first character and lowercases the rest using the current culture.
            // For example "hELLO wORLD" becomes "Hello world", and "a" becomes "A" because
            // Substring(1, 0) yields an empty string. An empty string makes Substring(0, 1) throw
            // ArgumentOutOfRangeException and a null key throws NullReferenceException, so callers
            // must pass at least one character.
            return msgKey.ToString().Substring(0, 1).ToUpper() + msgKey.ToString().Substring(1, msgKey.ToString().Length - 1).ToLower();
        }

        /// <summary>
        /// Получить цвета Белой темы
        /// </summary>
        public static Dictionary<string, string> constantColorDefault = new Dictionary<string, string>()
        {
            //фон панели навигации
            {"NavigatePanel_Background", "#FFFFFF" },
            //цвет текста навигации
            {"NavigatePanel_Text", "#303e9f" },
            //цвет узнака навигации
            {"NavigatePanel_Icon", "#0091d3" },
            {"NavigatePanel_Line", "#303e9f" },

            {"BottomActivePanel_Background", "#0068ba" },
            {"BottomActivePanel_Text", "#FFFFFF" },
            {"BottomActivePanel_TextActive", "#8fe6f6" },
            {"BottomActivePanel_TextExec", "#48f882" },

            {"ButtonActiveAction_Background", "#0091d3" },
            {"ButtonActiveAction_Text", "#ffffff" },
            {"ButtonPanelText_Text", "#303f9f" },

            {"InputPlaceholder_Color", "#303e9f" },
            {"InputText_Color", "#303e9f" },
            {"InputLine_Color", "#0091d3" },
            {"Shadow_Background", "#78000000"  },
            {"Emblema_Background", "#0091d3" },

            // цвет фона страниц
            {"Shadow_Navigate_1", "#dddff0"  },
            // цвет фона страниц
            {"Shadow_Navigate_2", "#e1e2f1"  },
            // цвет фона страниц
            {"Shadow_Navigate_3", "#edeef7"  },
            // цвет фона страниц
            {"Shadow_Navigate_4", "#f6f7fb"  },
            // цвет фона страниц
            {"Shadow_Navigate_Fin", "#c9cce5"  },

            {"Shadow_Navigate_FinMenu", "#646464"  },

            // общее пространство
            {"AllSpace_Background", "#FFFFFF" },

            {"CentralPanel_Background", "#FFFFFF" },
            {"CentralPanel_Text", "#303e9f" },
            {"CentralPanel_TextAdd", "#303e9f" },
            {"CentralPanel_Icon", "#c4c4c4" },
            {"CentralPanel_IconActive", "#0091d3" },
            {"CentralPanel_IconInfo", "#8fe6f6" },
            {"CentralPanel_IconError", "#CC3300" },
            {"CentralPanel_IconNotActive", "#7f7f7f" },

            {"CentralPanelMessage_Background", "#FFFFFF" },
            {"CentralPanelMessage_LineAround", "#7f7f7f" },

            {"List_Background", "#ffffff" },
            {"ListInto_Background", "#f9f9f9" },
            {"ListIntoInverter_Background", "#f6fbff" },
            {"ListInto_Text", "#303f9f" },
            {"ListIntoActive_Text", "#2d94d4" },
            {"ListIntoInverter_Text", "#ffffff" },
            {"ListIntoAdd_Text", "#303f9f" },
            {"ListIntoAddInverter_Text", "#ffffff" },
            {"ListBoxLine_Background", "#000000" },
            {"StatusWait_Text", "#FF6600" },
            {"StatusExec_Text", "#0091d3" },
            {"StatusOk_Text", "#33CC66" },
            {"StatusError_Text", "#CC3300" },
            {"SourcePayment_Background", "#ccf0ff" },

            { "FloatMessage_Background", "#FFFFFF" },
            { "FloatMessage_HeaderText", "#3498db" },
            { "FloatMessage_InfoText", "#303f9f" },
            { "FloatMessage_ErrorText", "#CC3300" },
            { "FloatMessage_OkText", "#33CC66" },
            { "FloatMessage_CancelText", "#303f9f" },
            { "FloatMessage_ExecText", "#1a4298" },
            { "FloatMessage_InfoIcon", "#0096D6" },
            { "FloatMessage_ErrorIcon", "#CC3300" },

            { "ClipBoard_Background", "#ffffff" },
            { "ClipBoard_Text", "#303e9f" },

            { "CardPanel_Text", "#FFFFFF" },
            { "CardPanel_TextAdd", "#0091d3" },
            { "CardPanel_ActiveText", "#FFFFFF" },
        };
        /// <summary>
        /// Получить цвета Light темы
        /// </summary>
        public static Dictionary<string, string> constantColorVip = new Dictionary<string, string>()
        {
            //фон панели навигации
            {"NavigatePanel_Background", "#FFFFFF" },
            //цвет текста навигации
            {"NavigatePanel_Text", "#f26f22" },
            //цвет узнака навигации
            {"NavigatePanel_Icon", "#f26f22" },
            {"NavigatePanel_Line", "#f26f22" },

            {"BottomActivePanel_Background", "#e97118" },
            {"BottomActivePanel_Text", "#FFFFFF" },
            {"BottomActivePanel_TextActive", "#000000" },
            {"BottomActivePanel_TextExec", "#33CC66" },

            {"ButtonActiveAction_Background", "#f26f22" },
            {"ButtonActiveAction_Text", "#FFFFFF" },
            {"ButtonPanelText_Text", "#000000" },

            {"InputPlaceholder_Color", "#000000" },
            {"InputText_Color", "#000000" },
            {"InputLine_Color", "#f26f22" },
            {"Shadow_Background", "#80000000"  },
            {"Emblema_Background", "#0091d3" },

            {"Shadow_Navigate_1", "#e2dcd9"  },
            {"Shadow_Navigate_2", "#55ded7d3"  },
            {"Shadow_Navigate_3", "#55dcd5d1"  },
            {"Shadow_Navigate_4", "#55c9c1ce"  },
            {"Shadow_Navigate_Fin", "#e2dcd9"  },

            {"Shadow_Navigate_FinMenu", "#646464"  },

            // общее пространство
            {"AllSpace_Background", "#FFFFFF" },

            {"CentralPanel_Background", "#FFFFFF" },
            {"CentralPanel_Text", "#000000" },
            {"CentralPanel_TextAdd", "#f36f1f" },
            {"CentralPanel_Icon", "#c4c4c4" },
            {"CentralPanel_IconActive", "#f26f22" },
            {"CentralPanel_IconInfo", "#ffffff" },
            {"CentralPanel_IconError", "#CC3300" },
            {"CentralPanel_IconNotActive", "#c5c5c7" },

            {"CentralPanelMessage_Background", "#c5c5c7" },
            {"CentralPanelMessage_LineAround", "#000000" },

            {"List_Background", "#FFFFFF" },
            {"ListInto_Background", "#f9f9f9" },
            {"ListIntoInverter_Background", "#5a5c61" },
            {"ListInto_Text", "#FFFFFF" },
            {"ListIntoActive_Text", "#e99d64" },
            {"ListIntoInverter_Text", "#b0b1b3" },
            {"ListIntoAdd_Text", "#FFFFFF" },
            {"ListIntoAddInverter_Text", "#ffffff" },
            {"ListBoxLine_Background", "#000000" },
            {"StatusWait_Text", "#FF6600" },
            {"StatusExec_Text", "#0096D6" },
            {"StatusOk_Text", "#33CC66" },
            {"StatusError_Text", "#CC3300" },
            {"SourcePayment_Background", "#aaabad" },

            { "FloatMessage_Background", "#FFFFFF" },
            { "FloatMessage_HeaderText", "#5a5c61" },
            { "FloatMessage_InfoText", "#000000" },
            { "FloatMessage_ErrorText", "#CC3300" },
            { "FloatMessage_OkText", "#33CC66" },
            { "FloatMessage_CancelText", "#5a5c61" },
            { "FloatMessage_ExecText", "#f05a22" },
            { "FloatMessage_InfoIcon", "#ff8b4e" },
            { "FloatMessage_ErrorIcon", "#CC3300" },

            { "ClipBoard_Background", "#ffffff" },
            { "ClipBoard_Text", "#f26f22" },

            { "CardPanel_Text", "#FFFFFF" },
            { "CardPanel_TextAdd", "#f26f22" },
            { "CardPanel_ActiveText", "#FFFFFF" },
        };
        /// <summary>
        /// Получить цвета Dark темы
        /// </summary>
        public static Dictionary<string, string> constantColorDarkness = new Dictionary<string, string>()
        {
            //фон панели навигации
            {"NavigatePanel_Background", "#000000" },
            //цвет текста навигации
            {"NavigatePanel_Text", "#ffffff" },
            //цвет узнака навигации
            {"NavigatePanel_Icon", "#ffffff" },
            {"NavigatePanel_Line", "#0091d3" },

            {"BottomActivePanel_Background", "#0068ba" },
            {"BottomActivePanel_Text", "#FFFFFF" },
            {"BottomActivePanel_TextActive", "#8fe6f6" },
            {"BottomActivePanel_TextExec", "#48f882" },

            {"ButtonActiveAction_Background", "#0091d3" },
            {"ButtonActiveAction_Text", "#FFFFFF" },
            {"ButtonPanelText_Text", "#FFFFFF" },

            {"InputPlaceholder_Color", "#ffffff" },
            {"InputText_Color", "#ffffff" },
            {"InputLine_Color", "#0091d3" },
            {"Shadow_Background", "#55000000"  },
            {"Emblema_Background", "#0091d3" },

            {"Shadow_Navigate_1", "#dddff0"  },
            {"Shadow_Navigate_2", "#e1e2f1"  },
            {"Shadow_Navigate_3", "#edeef7"  },
            {"Shadow_Navigate_4", "#f6f7fb"  },
            {"Shadow_Navigate_Fin", "#c9cce5"  },

            {"Shadow_Navigate_FinMenu", "#646464"  },

            // общее пространство
            {"AllSpace_Background", "#000000" },

            {"CentralPanel_Background", "#000000" },
            {"CentralPanel_Text", "#FFFFFF" },
            {"CentralPanel_TextAdd", "#b6d7e6" },
            {"CentralPanel_Icon", "#c4c4c4" },
            {"CentralPanel_IconActive", "#0091d3" },
            {"CentralPanel_IconInfo", "#ffffff" },
            {"CentralPanel_IconError", "#CC3300" },
            {"CentralPanel_IconNotActive", "#b0b0b0" },

            {"CentralPanelMessage_Background", "#000000" },
            {"CentralPanelMessage_LineAround", "#b0b0b0" },

            {"List_Background", "#000000" },
            {"ListInto_Background", "#272727" },
            {"ListIntoInverter_Background", "#7f7f7f" },
            {"ListInto_Text", "#FFFFFF" },
            {"ListIntoActive_Text", "#33CC66" },
            {"ListIntoInverter_Text", "#000000" },
            {"ListIntoAdd_Text", "#5bc1f1" },
            {"ListIntoAddInverter_Text", "#000000" },
            {"ListBoxLine_Background", "#FFFFFF" },
            {"StatusWait_Text", "#FF6600" },
            {"StatusExec_Text", "#5bdbf1" },
            {"StatusOk_Text", "#33CC66" },
            {"StatusError_Text", "#CC3300" },
            {"SourcePayment_Background", "#000000" },

            { "FloatMessage_Background", "#c3c3c3" },
            { "FloatMessage_HeaderText", "#0096D6" },
            { "FloatMessage_InfoText", "#303f9f" },
            { "FloatMessage_ErrorText", "#CC3300" },
            { "FloatMessage_OkText", "#2fa957" },
            { "FloatMessage_CancelText", "#303f9f" },
            { "FloatMessage_ExecText", "#FFFFFF" },
            { "FloatMessage_InfoIcon", "#0096D6" },
            { "FloatMessage_ErrorIcon", "#CC3300" },

            { "ClipBoard_Background", "#ffffff" },
            { "ClipBoard_Text", "#000000" },

            { "CardPanel_Text", "#FFFFFF" },
            { "CardPanel_TextAdd", "#fdc401" },
            { "CardPanel_ActiveText", "#FFFFFF" },
        };


        /// <summary>
        /// Получить цвета Night Raldavo темы
        /// </summary>
        public static Dictionary<string, string> constantColorNightRaldavo = new Dictionary<string, string>()
        {
            //фон панели навигации
            {"NavigatePanel_Background", "#203665" },
            //цвет текста навигации
            {"NavigatePanel_Text", "#ffffff" },
            //цвет узнака навигации
            {"NavigatePanel_Icon", "#ffffff" },
            {"NavigatePanel_Line", "#0091d3" },

            {"BottomActivePanel_Background", "#203665" },
            {"BottomActivePanel_Text", "#FFFFFF" },
            {"BottomActivePanel_TextActive", "#8fe6f6" },
            {"BottomActivePanel_TextExec", "#48f882" },

            {"ButtonActiveAction_Background", "#0091d3" },
            {"ButtonActiveAction_Text", "#FFFFFF" },
            {"ButtonPanelText_Text", "#FFFFFF" },

            {"InputPlaceholder_Color", "#ffffff" },
            {"InputText_Color", "#ffffff" },
            {"InputLine_Color", "#0091d3" },
            {"Shadow_Background", "#55FFFFFF"  },
            {"Emblema_Background", "#0091d3" },

            {"Shadow_Navigate_1", "#550e1c3a"  },
            {"Shadow_Navigate_2", "#550e1c3b"  },
            {"Shadow_Navigate_3", "#550f1e3d"  },
            {"Shadow_Navigate_4", "#550f1f3f"  },
            {"Shadow_Navigate_Fin", "#111f43"  },

            {"Shadow_Navigate_FinMenu", "#646464"  },

            // общее пространство
            {"AllSpace_Background", "#112349" },

            {"CentralPanel_Background", "#112349" },
            {"CentralPanel_Text", "#ffffff" },
            {"CentralPanel_TextAdd", "#b6d7e6" },
            {"CentralPanel_Icon", "#c4c4c4" },
            {"CentralPanel_IconActive", "#0091d3" },
            {"CentralPanel_IconInfo", "#ffffff" },
            {"CentralPanel_IconError", "#CC3300" },
            {"CentralPanel_IconNotActive", "#b0b0b0" },

            {"CentralPanelMessage_Background", "#112349" },
            {"CentralPanelMessage_LineAround", "#b0b0b0" },

            {"List_Background", "#203665" },
            {"ListInto_Background", "#112349" },
            {"ListIntoInverter_Background", "#7f7f7f" },
            {"ListInto_Text", "#FFFFFF" },
            {"ListIntoActive_Text", "#ccf0ff" },
            {"ListIntoInverter_Text", "#000000" },
            {"ListIntoAdd_Text", "#FFFFFF" },
            {"ListIntoAddInverter_Text", "#000000" },
            {"ListBoxLine_Background", "#FFFFFF" },
            {"StatusWait_Text", "#FF6600" },
            {"StatusExec_Text", "#5bdbf1" },
            {"StatusOk_Text", "#33CC66" },
            {"StatusError_Text", "#CC3300" },
            {"SourcePayment_Background", "#203665" },

            { "FloatMessage_Background", "#c3c3c3" },
            { "FloatMessage_HeaderText", "#0096D6" },
            { "FloatMessage_InfoText", "#303f9f" },
            { "FloatMessage_ErrorText", "#CC3300" },
            { "FloatMessage_OkText", "#2fa957" },
            { "FloatMessage_CancelText", "#303f9f" },
            { "FloatMessage_ExecText", "#FFFFFF" },
            { "FloatMessage_InfoIcon", "#0096D6" },
            { "FloatMessage_ErrorIcon", "#CC3300" },

            { "ClipBoard_Background", "#ffffff" },
            { "ClipBoard_Text", "#203665" },

            { "CardPanel_Text", "#FFFFFF" },
            { "CardPanel_TextAdd", "#0091d3" },
            { "CardPanel_ActiveText", "#FFFFFF" },
        };


        /// <summary>
        /// Получить цвета Fifty Raldavo темы
        /// </summary>
        public static Dictionary<string, string> constantColorFiftyRaldavo = new Dictionary<string, string>()
        {
            //фон панели навигации
            {"NavigatePanel_Background", "#272727" },
            //цвет текста навигации
            {"NavigatePanel_Text", "#f26f22" },
            //цвет узнака навигации
            {"NavigatePanel_Icon", "#f26f22" },
            {"NavigatePanel_Line", "#f26f22" },

            {"BottomActivePanel_Background", "#ff692e" },
            {"BottomActivePanel_Text", "#000000" },
            {"BottomActivePanel_TextActive", "#ffffff" },
            {"BottomActivePanel_TextExec", "#48f882" },

            {"ButtonActiveAction_Background", "#f26f22" },
            {"ButtonActiveAction_Text", "#ffffff" },
            {"ButtonPanelText_Text", "#FFFFFF" },

            {"InputPlaceholder_Color", "#ffffff" },
            {"InputText_Color", "#ffffff" },
            {"InputLine_Color", "#f26f22" },
            {"Shadow_Background", "#55FFFFFF"},
            {"Emblema_Background", "#0091d3" },

            {"Shadow_Navigate_1", "#383838" },
            {"Shadow_Navigate_2", "#383838" },
            {"Shadow_Navigate_3", "#404040"  },
            {"Shadow_Navigate_4", "#404040"  },
            {"Shadow_Navigate_Fin", "#46484d"  },

            {"Shadow_Navigate_FinMenu", "#646464"  },

            // общее пространство
            {"AllSpace_Background", "#272727" },

            {"CentralPanel_Background", "#272727" },
            {"CentralPanel_Text", "#FFFFFF" },
            {"CentralPanel_TextAdd", "#f26f22" },
            {"CentralPanel_Icon", "#c4c4c4" },
            {"CentralPanel_IconActive", "#f26f22" },
            {"CentralPanel_IconInfo", "#ffffff" },
            {"CentralPanel_IconError", "#CC3300" },
            {"CentralPanel_IconNotActive", "#b0b0b0" },

            {"CentralPanelMessage_Background", "#3e434b" },
            {"CentralPanelMessage_LineAround", "#b0b0b0" },

            {"List_Background", "#272727" },
            {"ListInto_Background", "#535353" },
            {"ListIntoInverter_Background", "#7f7f7f" },
            {"ListInto_Text", "#FFFFFF" },
            {"ListIntoActive_Text", "#e99d64" },
            {"ListIntoInverter_Text", "#000000" },
            {"ListIntoAdd_Text", "#FFFFFF" },
            {"ListIntoAddInverter_Text", "#000000" },
            {"ListBoxLine_Background", "#FFFFFF" },
            {"StatusWait_Text", "#FF6600" },
            {"StatusExec_Text", "#5bdbf1" },
            {"StatusOk_Text", "#33CC66" },
            {"StatusError_Text", "#CC3300" },
            {"SourcePayment_Background", "#535353" },

            { "FloatMessage_Background", "#c3c3c3" },
            { "FloatMessage_HeaderText", "#ea6522" },
            { "FloatMessage_InfoText", "#ea6522" },
            { "FloatMessage_ErrorText", "#CC3300" },
            { "FloatMessage_OkText", "#2fa957" },
            { "FloatMessage_CancelText", "#000000" },
            { "FloatMessage_ExecText", "#FFFFFF" },
            { "FloatMessage_InfoIcon", "#e93c1b" },
            { "FloatMessage_ErrorIcon", "#CC3300" },

            { "ClipBoard_Background", "#ffffff" },
            { "ClipBoard_Text", "#272727" },

            { "CardPanel_Text", "#FFFFFF" },
            { "CardPanel_TextAdd", "#f26f22" },
            { "CardPanel_ActiveText", "#FFFFFF" },
        };


        /// <summary>
        /// Получить константу
        /// </summary>
        /// <returns></returns>
        public static string GetMessageSelect(string msgKey)
        {
            // A null key is replaced by "FloatMessage_ErrorText" because Dictionary.ContainsKey
            // throws ArgumentNullException on null. A GetPrgColorSelect attribute left without
            // msgKey therefore renders in the current theme's error-text color instead of failing.
            msgKey = msgKey == null ? "FloatMessage_ErrorText" : msgKey;
            // This initial value is always replaced by the switch below. Its default branch also
            // sends any unrecognized code, and a null code (C# routes a null string to default),
            // to this white palette.
            Dictionary<string, string> color = constantColorDefault;
            // The theme code is compared as a string, so values such as "05" or " 5" fall into the
            // default branch. Codes 0, 2, 3 and 4 share constantColorDefault, 6 and 8 share
            // constantColorFiftyRaldavo, and 1, 5 and 7 each have their own palette. For example
            // theme "7" with key "List_Background" yields "#203665".
            switch (App.RootPg.MainThemeApp)
            {
                case "0": color = constantColorDefault; break;
                case "1": color = constantColorDarkness; break;
                case "2": color = constantColorDefault; break;
                case "3": color = constantColorDefault; break;
                case "4": color = constantColorDefault; break;
                case "5": color = constantColorVip; break;
                case "6": color = constantColorFiftyRaldavo; break;
                case "7": color = constantColorNightRaldavo; break;
                case "8": color = constantColorFiftyRaldavo; break;
                default: color = constantColorDefault; break;
            }
            // Keys are matched case-sensitively with the dictionary's default comparer. A key
            // missing from the chosen palette is returned as is, so a literal such as "#FF0000"
            // passes straight through to Color.FromHex, and a mistyped key name also comes back
            // unchanged instead of throwing here.
            if (color.ContainsKey(msgKey))
            {
                return color[msgKey].ToString();
            }
            else
            {
                return msgKey;
            }
        }
        #endregion

        #region Text
        /// <summary>
        /// Получить константу
        /// </summary>
        /// <returns></returns>
        public static string GetMessage(string msgKey)
        {
            return msgKey;
        }

        /// <summary>
        /// Получить константу с первой заглавной буквой
        /// </summary>
        /// <returns></returns>
        public static string GetMessageUpperStart(string msgKey)
        {
            return msgKey;
        }

        /// <summary>
        /// Получить константу в верхнем регистре
        /// </summary>
        /// <returns></returns>
        public static string GetMessageUpper(string msgKey)
        {
            return msgKey;
        }

        /// <summary>
        /// Получить константу в нижнем регистре
        /// </summary>
        /// <returns></returns>
        public static string GetMessageLower(string msgKey)
        {
            return msgKey;
        }
        #endregion

        #region Размеры
        /// <summary>
        /// Установить ширину
        /// </summary>
        /// <param name="msgKey"></param>
        /// <returns></returns>
        public static double GetRealWidthSize(string msgKey)
        {
            // int.Parse accepts only integer text, so "12.5", an empty string or null throws
            // FormatException or ArgumentNullException while the page's XAML is loading. The
            // parsed value is held as a double so the scaled product keeps its fractional part.
            double intSize = int.Parse(msgKey);
            // Width scales linearly with App.screenD2X and has no platform or font adjustment. For
            // example, if screenD2X were 0.36, "1000" would give 360.
            return intSize * App.screenD2X;
        }

        /// <summary>
        /// Установить высоту
        /// </summary>
        /// <param name="msgKey"></param>
        /// <returns></returns>
        public static double GetRealHeightSize(string msgKey)
        {
            double intSize = int.Parse(msgKey);
            // Height scaling depends on the platform. iOS shrinks the result by a fixed 0.85 and
            // ignores the font scale, while Android and every other platform divide by
            // App.fontScale. With screenD2Y = 2 and fontScale = 1.25, "100" gives 100 * 2 * 0.85 =
            // 170 on iOS and 100 * 2 / 1.25 = 160 on Android.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS: return intSize * App.screenD2Y * 0.85;
                // A fontScale above 1 makes the returned height smaller than the plain
                // screen-scaled value, and one below 1 makes it larger.
                case Xamarin.Forms.Device.Android: return intSize * App.screenD2Y / App.fontScale;
                // Platforms other than iOS and Android use the same formula as Android.
                default: return intSize * App.screenD2Y / App.fontScale;
            }
        }

        /// <summary>
        /// Установить высоту
        /// </summary>
        /// <param name="msgKey"></param>
        /// <returns></returns>
        public static double GetRealHeightLayoutSize(string msgKey)
        {
            // Layout heights use the separate App.screenD2YN factor and, unlike GetRealHeightSize,
            // apply neither the iOS 0.85 factor nor the font scale. The same integer string can
            // therefore give different results from the two methods.
            double intSize = int.Parse(msgKey);
            return intSize * App.screenD2YN;
        }
        #endregion

        #region Изображения

        /// <summary>
        /// Выбор логотипа логин страницы
        /// </summary>
        /// <returns></returns>
        public static ImageSource GetLoginEmblem()
        {
            // Every branch of the switch below, default included, assigns a source, so this null
            // is always overwritten and the method does not return null.
            ImageSource vImageSource = null;
            // Codes 1 to 4 and 7 pick the white emblem, 5 the dark one, 6 and 8 the grey one, and
            // 0 or any other code the plain one. Resource names are passed whole to
            // ImageSource.FromResource, so renaming an embedded image means changing these
            // strings.
            switch (App.RootPg.MainThemeApp)
            {
                case "0": vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPage.png"); break;
                case "1":
                case "2":
                case "3":
                case "4":
                case "7": vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPageWhite.png"); break;
                case "5": vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPageDark.png"); break;
                case "6":
                case "8":
                                   vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPageGrey.png"); break;
                default: vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPage.png"); break;
            }
            return vImageSource;
        }

        /// <summary>
        /// Выбор логотипа страницы меню
        /// </summary>
        /// <returns></returns>
        public static ImageSource GetMenuEmblem()
        {
            ImageSource vImageSource = null;
            // Uses the same theme-to-image mapping and resource names as GetLoginEmblem, but as
            // separate code: a change to one method does not carry over to the other.
            switch (App.RootPg.MainThemeApp)
            {
                case "0": vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPage.png"); break;
                case "1":
                case "2":
                case "3":
                case "4":
                case "7": vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPageWhite.png"); break;
                case "5": vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPageDark.png"); break;
                case "6":
                case "8":
                    vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPageGrey.png"); break;
                default: vImageSource = ImageSource.FromResource("ValsaTo.img.emblemLoginPage.png"); break;
            }
            return vImageSource;
        }
        #endregion

        #region GetColorGradient
        /// <summary>
        /// Выбор цвета при его задании RGB
        /// </summary>
        /// <returns></returns>
        public static Color GetColorGradientHexRange(int vRange, int vMenu = 0)
        {
            // This starting color is kept for any theme code that no case below lists, for example
            // "9" or null, because this switch has no default branch. Color.FromHex reads
            // eight-digit strings as alpha first, then red, green and blue, so these values are
            // translucent overlays.
            Color vColor = Color.FromHex("#50333438");
            switch (App.RootPg.MainThemeApp)
            {
                case "0":
                case "2":
                case "3":
                case "4":
                    {
                        // vRange picks the gradient step, and a nonzero vMenu (it defaults to 0)
                        // selects a second color. For themes 0, 2, 3 and 4, ranges 1 and 2 give
                        // the same color when vMenu is 0 and differ only when vMenu is nonzero.
                        // Any other vRange, including 0 or a negative value, ignores vMenu.
                        switch (vRange)
                        {
                            case 1:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50a2a6db");
                                else
                                    vColor = Color.FromHex("#50323232");
                                break;
                            case 2:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50a2a6db");
                                else
                                    vColor = Color.FromHex("#505a5a5a");
                                break;
                            default: vColor = Color.FromHex("#50323232"); break;
                        }
                        break;
                    }
                case "1":
                    {
                        // Theme 1 ignores vMenu entirely. Only vRange 2 has its own color, and any
                        // other range falls back to the range 1 color.
                        switch (vRange)
                        {
                            case 1: vColor = Color.FromHex("#50b5b9e3"); break;
                            case 2: vColor = Color.FromHex("#50dddff1"); break;
                            default: vColor = Color.FromHex("#50b5b9e3"); break;
                        }
                        break;
                    }
                case "7":
                    {
                        // For theme 7, ranges 1 and 2 return identical colors, so only vMenu
                        // changes the result. The default branch matches the vMenu 0 color.
                        switch (vRange)
                        {
                            case 1:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50142346");
                                else
                                    vColor = Color.FromHex("#50111f43");
                                break;

                            case 2:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50142346");
                                else
                                    vColor = Color.FromHex("#50111f43");
                                break;

                            default: vColor = Color.FromHex("#50142346"); break;
                        }
                        break;
                    }
                case "5":
                    {
                        // Theme 5 gives a distinct color for each combination of range 1 or 2 with
                        // vMenu zero or nonzero. Its default color matches none of the four.
                        switch (vRange)
                        {
                            case 1:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50c8bcb7");
                                else
                                    vColor = Color.FromHex("#50505050");
                                break;

                            case 2:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50c8bfb9");
                                else
                                    vColor = Color.FromHex("#505a5a5a");
                                break;

                            default: vColor = Color.FromHex("#50a6a6a6"); break;
                        }
                        break;
                    }
                case "6":
                case "8":
                            {
                        // Themes 6 and 8 return the same two colors for ranges 1 and 2. The
                        // nonzero-vMenu color equals both the default branch and the method's
                        // initial value, so this case and an unlisted theme code return the same
                        // color.
                        switch (vRange)
                        {
                            case 1:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50404149");
                                else
                                    vColor = Color.FromHex("#50333438");
                                break;

                            case 2:
                                if (vMenu == 0)
                                    vColor = Color.FromHex("#50404149");
                                else
                                    vColor = Color.FromHex("#50333438");
                                break;

                            default: vColor = Color.FromHex("#50333438"); break;
                        }
                        break;
                    }
            }
            return vColor;
        }

        /// <summary>
        /// Выбор цвета при его задании RGB
        /// </summary>
        /// <returns></returns>
        public static Color GetColorGradientHexWaitPage(int isFinish)
        {
            // Color.White is returned for theme codes that no case lists, because this switch also
            // lacks a default branch.
            Color vColor = Color.White;
            switch (App.RootPg.MainThemeApp)
            {
                case "0":
                case "2":
                case "3":
                case "4": 
                    {
                        // isFinish selects one of three values, 0, 1 or 2. Any other value takes
                        // the default branch, which for themes 0, 2, 3 and 4 repeats the isFinish
                        // 1 color; the other themes have their own fallback colors.
                        switch (isFinish)
                        {
                            case 0: vColor = Color.FromHex("#283282"); break;
                            case 1: vColor = Color.FromHex("#303e9f"); break;
                            case 2: vColor = Color.FromHex("#78ffffff"); break;
                            default: vColor = Color.FromHex("#303e9f"); break;
                        }
                        break;
                    }
                case "1":
                    {
                        // Themes 1, 6 and 8 return identical colors for every isFinish value.
                        // Theme 5 matches them except in its default branch.
                        switch (isFinish)
                        {
                            case 0: vColor = Color.FromHex("#373737"); break;
                            case 1: vColor = Color.FromHex("#3a3a3a"); break;
                            case 2: vColor = Color.FromHex("#50a2a2a2"); break;
                            default: vColor = Color.FromHex("#ffffff"); break;
                        }
                        break;
                    }
                case "7":
                    {
                        // Theme 7 reuses the isFinish 0 and 1 colors of themes 0, 2, 3 and 4, but
                        // has its own colors for 2 and for the default branch.
                        switch (isFinish)
                        {
                            case 0: vColor = Color.FromHex("#283282"); break;
                            case 1: vColor = Color.FromHex("#303e9f"); break;
                            case 2: vColor = Color.FromHex("#50919ebf"); break;
                            default: vColor = Color.FromHex("#ffffff"); break;
                        }
                        break;
                    }
                case "5":
                    {
                        switch (isFinish)
                        {
                            case 0: vColor = Color.FromHex("#373737"); break;
                            case 1: vColor = Color.FromHex("#3a3a3a"); break;
                            case 2: vColor = Color.FromHex("#50a2a2a2"); break;
                            default: vColor = Color.FromHex("#58595b"); break;
                        }
                        break;
                    }
                case "6":
                case "8":
                    {
                        switch (isFinish)
                        {
                            case 0: vColor = Color.FromHex("#373737"); break;
                            case 1: vColor = Color.FromHex("#3a3a3a"); break;
                            case 2: vColor = Color.FromHex("#50a2a2a2"); break;
                            default: vColor = Color.FromHex("#ffffff"); break;
                        }
                        break;
                    }
            }
            return vColor;
        }
        #endregion

        #region Дополнительные свойства
        /// <summary>
        /// Returns a margin with only a bottom edge: 3 units on iOS, and 13 on Android and all
        /// other platforms. The value is not passed through the screen scale factors.
        /// </summary>
        public static Thickness GetThicknessByPhone()
        {
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS: return new Thickness(0, 0, 0, 3);
                case Xamarin.Forms.Device.Android: return new Thickness(0, 0, 0, 13);
                default: return new Thickness(0, 0, 0, 13);
            }
        }

        /// <summary>
        /// Ширина сетки карты под устройство
        /// </summary>
        public static double GetCardGridWidth()
        {
            // Card grid width goes through GetRealWidthSize, so it follows App.screenD2X. Android
            // uses 1100 units and iOS or any other platform 1000; with screenD2X = 0.3 that is 330
            // versus 300.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS: return GetRealWidthSize("1000");
                case Xamarin.Forms.Device.Android: return GetRealWidthSize("1100");
                default: return GetRealWidthSize("1000");
            }
        }
        #endregion
    }

    #region Patterns
    /// <summary>
    /// Установить высоту
    /// </summary>
    public class HSize : Xamarin.Forms.Xaml.IMarkupExtension
    {
        /// <summary>
        /// Set from the markup extension's s property, for example s=40. It must be integer text
        /// because GetRealHeightSize parses it with int.Parse.
        /// </summary>
        public string s { get; set; }
        /// <summary>
        /// XAML calls ProvideValue while the page is built and stores the returned boxed double, so
        /// later changes to App's scale factors do not resize elements already created.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return PrgConstants.GetRealHeightSize(s);
        }
    }

    /// <summary>
    /// Установить высоту
    /// </summary>
    public class HLayoutSize : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string s { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Uses the layout height factor (screenD2YN), with no platform or font-scale
            // adjustment.
            return PrgConstants.GetRealHeightLayoutSize(s);
        }
    }

    /// <summary>
    /// Установить высоту под устройство
    /// </summary>
    public class HSizeDevice : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string s { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Starts from the platform-adjusted height of GetRealHeightSize, which already
            // includes the iOS 0.85 factor or the Android font-scale division.
            double baseD = PrgConstants.GetRealHeightSize(s);
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.iOS:
                    // On iOS a fixed 20 units is subtracted after scaling, without scaling the 20
                    // itself. With the earlier example "100" gives 170 - 20 = 150, and "10" gives
                    // 17 - 20 = -3, so small inputs can go below zero.
                    baseD = baseD - 20;
                    break;
                // Android and any other platform return the scaled height unchanged.
                case Xamarin.Forms.Device.Android:
                    break;
            }
            return baseD;
        }
    }

    /// <summary>
    /// Установить ширину
    /// </summary>
    public class WSize : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string s { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Scales by App.screenD2X through GetRealWidthSize, so s must be integer text.
            return PrgConstants.GetRealWidthSize(s);
        }
    }

    /// <summary>
    /// Установить ширину
    /// </summary>
    public class WLayoutSize : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string s { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Uses the same width scaling as WSize with no separate layout factor, so both
            // extensions return equal values for the same s.
            return PrgConstants.GetRealWidthSize(s);
        }
    }

    /// <summary>
    /// Получить из констант
    /// </summary>
    public class GetPrgConstants : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string msgKey { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return PrgConstants.GetMessage(msgKey);
        }
    }

    /// <summary>
    /// Получить из констант с первой буквой верхней
    /// </summary>
    public class GetPrgConstantsUpperStart : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string msgKey { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return PrgConstants.GetMessageUpperStart(msgKey);
        }
    }

    /// <summary>
    /// Получить из констант в верхнем регистре
    /// </summary>
    public class GetPrgConstantsUpper : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string msgKey { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return PrgConstants.GetMessageUpper(msgKey);
        }
    }

    /// <summary>
    /// Получить из констант в нижнем регистре
    /// </summary>
    public class GetPrgConstantsLower : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string msgKey { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return PrgConstants.GetMessageLower(msgKey);
        }
    }

    /// <summary>
    /// Получить цвет из констант
    /// </summary>
    public class GetPrgColor : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string msgKey { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // The key passes through GetMessage, which returns it unchanged, so msgKey must itself
            // be a hex color string such as "#303e9f". Palette names such as "List_Background" are
            // resolved only by GetPrgColorSelect.
            return Color.FromHex(PrgConstants.GetMessage(msgKey));
        }
    }

    /// <summary>
    /// Получить выбранный цвет из констант
    /// </summary>
    public class GetPrgColorSelect : Xamarin.Forms.Xaml.IMarkupExtension
    {
        public string msgKey { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Resolves msgKey against the current theme palette. An unknown key reaches
            // Color.FromHex as is, so both a palette name and a literal hex value work. The theme
            // is read when the page's XAML loads, so a theme switch affects only pages built
            // afterward.
            return Color.FromHex(PrgConstants.GetMessageSelect(msgKey));
        }
    }
    #endregion

    #region
    /// <summary>
    /// Константы конфигурации разметки
    /// </summary>
    public static class ConfigConstants
    {
        //! Высота в Buttonbar
        public static readonly int ButtonBarHeight = 50;

        // Ширина в Leftbar
        public static readonly int LeftBarWidth = 100;

        // Высота в Treestate
        public static readonly double TreeStateHeight = 26;

        // Максимальная ширина ButtonBar
        public static readonly double MaxButtonBarWidth = 100;

        // Цвет текста правой части страницы - БЕЛЫЙ
        public static readonly string TextColor_as_White = "#FFFFFF";
    }
    #endregion
}
