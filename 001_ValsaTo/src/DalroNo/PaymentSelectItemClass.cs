/*
 * Holds one selectable payment entry for data binding. Plain string fields describe the entry, and
 * emblemaworktrend turns a hex code in emblemaimage into a one-character glyph string. Setting
 * isOn raises change notifications so that bound views re-read the properties that depend on the
 * selection.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalroNo
{
    public class PaymentSelectItemClass : INotifyPropertyChanged
    {
        public int _currnumber { set; get; } = -1;
        public int _notnumber { set; get; } = -1;
        public string sid { get; set; } = ""; 
        public string eid { get; set; } = "";
        public string vid { get; set; } = "";
        public string name { get; set; } = "";
        public string nameext { get; set; } = "";
        public string paramname { get; set; } = "";
        public string paramvalue { get; set; } = "";
        public string pictureworktrend { get; set; } = "";
        public string typepayment { get; set; } = "";
        public string emblemaimage { get; set; } = "";

        /// <summary>
        /// Parses emblemaimage as a hexadecimal code point and returns it as a string: "41" gives
        /// 65 and so "A". An empty, non-hex or out-of-range value throws inside the try, and the
        /// catch returns the fixed fallback code point instead.
        /// </summary>
        public string emblemaworktrend { get { try { return Char.ConvertFromUtf32(int.Parse(this.emblemaimage, System.Globalization.NumberStyles.HexNumber)); } catch { return Char.ConvertFromUtf32(int.Parse("F51E", System.Globalization.NumberStyles.HexNumber)); } } }
        public ImageSource moreinfo { set; get; }

        /// <summary>
        /// Recomputed on each read from a hex color string taken from PrgConstants; the result does
        /// not depend on isOn.
        /// </summary>
        public Color isoncolor { get { return Color.FromHex(PrgConstants.GetMessageSelect("StatusError_Text")); } }
        public ImageSource isonimage { get {
                return null;
            }
        }

        private bool _isOn;
        public bool isOn
        {
            get => _isOn;
            set
            {
                // Events fire only on a real change, so assigning the current value triggers no
                // rebinding.
                if (value != _isOn)
                {
                    _isOn = value;
                    OnPropertyChanged(nameof(isOn));
                    OnPropertyChanged(nameof(isonimage));
                    OnPropertyChanged(nameof(isoncolor));
                    OnPropertyChanged("selectcolor");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed; the isOn setter
        /// passes names explicitly so its dependent properties are notified too.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
