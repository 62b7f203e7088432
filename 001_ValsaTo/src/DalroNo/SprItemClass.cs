/*
 * Holds one selectable reference-list entry for data binding. emblemaworktrend turns the hex code
 * in pictureworktrend into a glyph string. Three color properties choose between an active color
 * and an inactive one based on isOn, and the isOn setter raises change notifications for each of
 * them so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalroNo
{
    public class SprItemClass:  INotifyPropertyChanged
    {
        public int _currnumber { set; get; } = -1;
        public string id { get; set; } = ""; 
        public string name { get; set; } = "";
        public string nameext { get; set; } = "";
        public string pictureworktrend { get; set; } = "";
        /// <summary>
        /// Uses the same hex-to-character conversion as the payment item, but reads
        /// pictureworktrend and falls back to a different fixed code point. With the default empty
        /// string, int.Parse throws, so the fallback is returned.
        /// </summary>
        public string emblemaworktrend { get { try { return Char.ConvertFromUtf32(int.Parse(this.pictureworktrend, System.Globalization.NumberStyles.HexNumber)); } catch { return Char.ConvertFromUtf32(int.Parse("F017", System.Globalization.NumberStyles.HexNumber)); } } }
        public string image { set; get; } = "";
        public string emblema { set; get; } = "";

        /// <summary>
        /// Colors are looked up by key through PrgConstants and parsed by Color.FromHex on every
        /// read. When isOn is false, the list background key is used.
        /// </summary>
        public Color selectcolorbackground { get { if (isOn) return Color.FromHex(PrgConstants.GetMessageSelect("ButtonActiveAction_Background")); else return Color.FromHex(PrgConstants.GetMessageSelect("List_Background")); } }

        /// <summary>
        /// Variant for views that show no background when unselected: Transparent takes the place
        /// of the list background.
        /// </summary>
        public Color selectcolorbackgroundtransparent { get { if (isOn) return Color.FromHex(PrgConstants.GetMessageSelect("ButtonActiveAction_Background")); else return Color.Transparent; } }
        /// <summary>
        /// Unselected text uses the same color that the selected background uses, so text and
        /// background swap that color with the selection.
        /// </summary>
        public Color selectcolortext { get { if (isOn) return Color.FromHex(PrgConstants.GetMessageSelect("ButtonActiveAction_Text")); else return Color.FromHex(PrgConstants.GetMessageSelect("ButtonActiveAction_Background")); } }

        private bool _isOn;
        public bool isOn
        {
            get => _isOn;
            set
            {
                // Any new computed color property must also be notified here, or bound views will
                // keep showing stale colors after a selection change.
                if (value != _isOn)
                {
                    _isOn = value;
                    OnPropertyChanged(nameof(isOn));
                    OnPropertyChanged(nameof(selectcolortext));
                    OnPropertyChanged(nameof(selectcolorbackground));
                    OnPropertyChanged(nameof(selectcolorbackgroundtransparent));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
