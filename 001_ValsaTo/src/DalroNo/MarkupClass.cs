/*
 * XAML markup extensions that turn a msgKey attribute into localized text through LocalesClass,
 * each with its own casing. ProvideValue returns a plain string when the page is built, so text
 * already shown does not follow a later change of ConfigClass.locale.
 */
using System;
using Xamarin.Forms.Xaml;

namespace DalroNo
{
    public class LocalesMarkup : IMarkupExtension
    {
        /// <summary>
        /// Set from XAML, e.g. msgKey=NoConnection; an unset key is passed on as null.
        /// </summary>
        public string msgKey { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalesClass.GetMessage(msgKey);
        }
    }

    public class LocalesMarkupUpperStart: IMarkupExtension
    {
        public string msgKey { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalesClass.GetMessageUpperStart(msgKey);
        }
    }

    public class LocalesMarkupUpper : IMarkupExtension
    {
        public string msgKey { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalesClass.GetMessageUpper(msgKey);
        }
    }

    public class LocalesMarkupLower : IMarkupExtension
    {
        public string msgKey { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return LocalesClass.GetMessageLower(msgKey);
        }
    }
}
