/*
 * Draws a vehicle seat map from a delimited string and lets the user pick free seats by tapping
 * them. Callers fill ElementStyle, ElementPrompt and the public vParam fields, then call SetValue.
 * SetValue reads the style options through SetParamValue, builds one horizontal row of seat frames
 * per row chunk, and attaches a tap handler to each non-blank seat. Taps go to DoOnFreeClicked or
 * DoOnBusyClicked, which share vSeatsSelected, vOutRow and the isActive flag. Busy taps and picks
 * over the limit are reported through EntryPage, so EntryPage must be set before the user taps.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;

using DalroNo;
using Cards;
using Cards.Payments;
using LocalesClass = Cards.LocalesClass;

namespace ValsaTo
{
    // Вывод на экран выбора мест схемы транспортного средства (автомобиля, самолета - если будет придумано)
    public class InputCarView : ContentView
    {
        // Ссылка на родительскую страницу ввода данных пользователем
        public PaymentEntryPage EntryPage;

        // Имя элемента управления ввода данных
        public string ElementName;

        // Заголовочная строка элемента управления ввода данных
        public string ElementPrompt;

        // Полный набор параметров, которые "включены"в поле Блобе как поля параметров через пробел, представление 
        // Символьной строки с параметрами для запроса (например:  "max=1 field=GetData_222 ... ")
        public string ElementStyle;

        // Выбранные места в виде массива (null - ничего не выбрано)
        public string[] vOutRow;

        // Список выбранных мест
        List<string> vSeatsSelected = new List<string>();

        // Входное значение
        string vInputValue = "";

        // Разделитель между массивами строк (рядами автомобильных сидений)
        string vParamRowBreak = "|";

        // Разделитель между сиденьями
        string vParamBreak = ";";

        // Тип транспорта (аэорплан - "air" или машина - "rw" )
        public string vParamTransport = "";

        // Описание отображаемой схемы
        public string vParamSchema = "";

        // Описание свободных мест, из которых можно выбрать
        public string vParamFree = "";

        // Описание занятых мест (информационно)
        public string vParamBusy = "";

        // Описание запрошенных мест 
        public string vParamSeats = "";

        // Максимальное число выбранных мест
        int vParamMax = 1;

        /// <summary>
        /// Set while a tap handler runs; both click handlers ignore a tap that arrives while it is
        /// true.
        /// </summary>
        public bool isActive = false;

        /// <summary>
        /// Seat type codes, read from the second item of each seat pair. Apart from BLANK, only the
        /// "rw" layout switch in SetValue acts on them. BLANK also stops a tap handler from being
        /// attached.
        /// </summary>
        const string cICVSeatType_BLANK  = "x";       // ПУСТО! - заполнение пробелов (отсутствующими местами!), это для формирования картинки перехода
        const string cICVSeatType_LUX    = "v";       // Сиденье комфорта (отступ справа)
        const string cICVSeatType_TOP    = "t";       // Сиденье с отступом сверху
        const string cICVSeatType_BOTTOM = "b";       // Сиденье с отступом снизу
        const string cICVSeatType_DIRECT = "d";       // Сиденье смотрит вниз
        const string cICVSeatType_REAR   = "r";       // Сиденье смотрит вверхи и назад
        const string cICVSeatType_RIGHT  = "n";       // Сиденье с отступом с правой стороны
        const string cICVSeatType_LEFT   = "u";       // Сиденье с отступом с левой стороны

        /// <summary>
        /// Theme colours filled in the constructor. WANT marks a seat held in vSeatsSelected, and
        /// FREE is restored when that seat is deselected.
        /// </summary>
        Color cICVSeatColor_SPACE;    // Цвет все памели (изветший автомобиля - между сидениями)
        Color cICVSeatColor_WALL;     // Цвет приборной панели - между рядами кресел и оформление кресел
        Color cICVSeatColor_BUSY;     // Цвет занятого места
        Color cICVSeatColor_FREE;     // Цвет свободного места
        Color cICVSeatColor_WANT;     // Цвет выбранного места
        Color cICVTextColor_BUSY;     // Цвет занятого места (текст)
        Color cICVTextColor_FREE;     // Цвет свободного места (текст)

        Label lblElementPrompt;
        StackLayout slCarSchema;
        Frame frm1;
        Frame frm2;
        BoxView bxLine;
        Label lbLine;
        Grid grMain;

        /// <summary>
        /// Builds the fixed frame once: the prompt label, an empty slCarSchema for SetValue to
        /// fill, and a grid that centres the schema in its middle column.
        /// </summary>
        public InputCarView()
        {
            // Инициализация данных по умолчанию
            ElementName   = "";
            ElementPrompt = "";
            ElementStyle  = "";


            // Each colour is looked up by key through PrgConstants.GetMessageSelect and parsed
            // with Color.FromHex.
            cICVSeatColor_SPACE = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Background"));      // Цвет все памели (изветший автомобиля - между сидениями)
            cICVSeatColor_WALL  = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_TextAdd"));         // Цвет приборной панели - между рядами кресел и оформление кресел
            cICVSeatColor_BUSY  = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Navigate_1"));            // Цвет занятого места
            cICVSeatColor_FREE  = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconInfo"));        // Цвет свободного места
            cICVSeatColor_WANT  = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_IconActive"));      // Цвет выбранного места
            cICVTextColor_BUSY  = Color.FromHex(PrgConstants.GetMessageSelect("Shadow_Background"));             // Цвет занятого места (текст)
            cICVTextColor_FREE  = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Background"));       // Цвет свободного места (текст)

            // Элемент описания (заголовочная строка) 
            lblElementPrompt = CreatorClass.CreatorLabel(
                new Label()
                {
                    Margin = 5,
                },
                "HFE,FB",
                "ListIntoAdd_Text", "42",
                null, null, null, null, null, null);

            // Строка схемы автомобиля
            slCarSchema = CreatorClass.CreatorStack(
                new StackLayout()
                {
                    Margin = 15,
                    Padding = 0,
                    Spacing = 0,
                },
                "OH", null, null, null);

            // frm1 and frm2 share the middle column and span all three rows. frm2 is added later,
            // so it is drawn over frm1, and its margin of 5 leaves a rim of frm1 showing around
            // it.
            frm1 = new Frame
            {
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListIntoAdd_Text")),
                BorderColor = Color.Transparent,
                HasShadow = false,
                CornerRadius = 15,
            };

            frm2 = new Frame
            {
                BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                BorderColor = Color.FromHex(PrgConstants.GetMessageSelect("ListInto_Background")),
                HasShadow = false,
                CornerRadius = 15,
                Margin = 5,
            };

            bxLine = new BoxView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 2,
                Color = Color.FromHex(PrgConstants.GetMessageSelect("ListIntoAdd_Text"))
            };

            lbLine = new Label()
            {
                HeightRequest = PrgConstants.GetRealHeightLayoutSize("10"),
            };

            grMain = CreatorClass.CreatorGrid(
                new Grid
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                },
                "ListInto_Background",
                "1,Auto,1",
                "*,Auto,*",
                null, null,
                false);

            grMain.Children.Add(frm1, 1, 0);
            Grid.SetRowSpan(frm1, 3);

            grMain.Children.Add(frm2, 1, 0);
            Grid.SetRowSpan(frm2, 3);

            // The schema stack sits in the middle row and middle column, inside both frames.
            grMain.Children.Add(slCarSchema, 1, 1);

            // lbLine has no text. It spans all columns of row 1 with its HeightRequest, so that
            // row keeps at least that height even when the schema is empty.
            grMain.Children.Add(lbLine, 0, 1);
            Grid.SetColumnSpan(lbLine, 3);


            // Собираем весь главный блок в целое
            Content = CreatorClass.CreatorStack(
                new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children =
                    {
                        CreatorClass.CreatorStack(
                            new StackLayout
                            {
                                Padding = 0,
                                Spacing = 0,
                                Children =
                                {
                                    CreatorClass.CreatorStack(
                                        new StackLayout
                                        {
                                            Padding = 0,
                                            Spacing = 0,
                                            Margin = new Thickness(10, 10, 0, 0),
                                            Children =
                                            {
                                                lblElementPrompt,
                                            }
                                        },
                                        "OH",
                                        null, null, null),

                                    CreatorClass.CreatorStack(
                                        new StackLayout
                                        {
                                            HeightRequest = PrgConstants.GetRealHeightLayoutSize("30"),
                                        },
                                        null, null, null, null),

                                    grMain,
                                }
                            },
                            null,
                            null, null, null),

                        bxLine,
                    }
                },
                null,
                "ListInto_Background",
                null, null);
        }

        /// <summary>
        /// Resets the delimiters and the seat limit to their defaults, then overrides them from the
        /// space-separated key=value tokens in ElementStyle; unknown keys are ignored.
        /// </summary>
        public void SetParamValue()
        {
            vParamRowBreak = "|";
            vParamBreak = ";";
            vParamMax = 1;

            foreach (string vParamTmp in ElementStyle.Split(' '))
            {
                // A token counts only if it contains an '=' that is not its last character, so
                // "max=" and "max" are skipped. The key is everything before the first '=' and the
                // value is everything after it; for example, "rowbreak=#" sets vParamRowBreak to
                // "#".
                if (vParamTmp != null && vParamTmp != "" && vParamTmp.IndexOf("=") >= 0 && vParamTmp.IndexOf("=") < vParamTmp.Length - 1)
                {
                    string x = vParamTmp.Substring(0, vParamTmp.IndexOf("="));
                    string y = vParamTmp.Substring(vParamTmp.IndexOf("=") + 1, vParamTmp.Length - vParamTmp.IndexOf("=") - 1);
                    switch (x)
                    {
                        case "rowbreak":
                            vParamRowBreak = y;
                            break;
                        case "break":
                            vParamBreak = y;
                            break;
                        case "max":
                            // int.Parse throws on a non-integer value such as "max=two", and the
                            // exception leaves both SetParamValue and SetValue. A zero or negative
                            // number is accepted here and raised to 1 later in SetValue.
                            vParamMax = int.Parse(y);
                            break;
                    }
                }
            }
        }

        // Установка значения
        public void SetValue(string vValue)
        {
            // Формирование внешнего вида
            slCarSchema.Children.Clear();

            // Входное значение
            vInputValue = vValue;

            // Параметры 
            lblElementPrompt.Text = ElementPrompt;
            // SetParamValue runs on every SetValue call, so a change to ElementStyle takes effect
            // at the next call.
            SetParamValue();

            // Fallbacks keep the splits below from using an empty separator and keep the limit at
            // one seat or more; for example, "max=0" ends up as 1.
            if (vParamRowBreak == "")
            {
                vParamRowBreak = "|";
            }
            if (vParamBreak == "")
            {
                vParamBreak = ";";
            }
            if (vParamMax < 1)
            {
                vParamMax = 1;
            }

            // Сброс выбора
            vOutRow = null;

            // The first four characters of the schema code are compared with four listed prefixes;
            // a schema shorter than four characters is compared whole. On a match, one extra row
            // break is appended, so the split below yields a trailing empty row, drawn as a single
            // space-coloured strip.
            string vTmpVal = (vParamSchema != null && vParamSchema.Length >= 4) ? vParamSchema.Substring(0, 4) : vParamSchema;
            if (vTmpVal == "1030" || vTmpVal == "1040" || vTmpVal == "1045" || vTmpVal == "1050")
            {
                vInputValue += vParamRowBreak;
            }

            // vParamFree is split with the seat separator into a list of free seat ids; any seat
            // id not found in it is treated as busy.
            string[] vListFree = vParamFree.Split(new string[] { vParamBreak }, StringSplitOptions.None);
            // Each row chunk becomes one horizontal StackLayout; for example, "1;t;2;b|3;v" gives
            // the rows "1;t;2;b" and "3;v".
            string[] vListRows = vInputValue.Split(new string[] { vParamRowBreak }, StringSplitOptions.None);

            // Sizes are scaled through PrgConstants and truncated to whole units by the int casts.
            double vSeatWidth = (int)PrgConstants.GetRealWidthSize("80");
            double vSeatHight = (int)PrgConstants.GetRealHeightLayoutSize("80");
            double vSeatBreakWidth = (int)PrgConstants.GetRealWidthSize("5");
            double vSeatBreakHight = (int)PrgConstants.GetRealHeightLayoutSize("5");
            float vSeatBreakCorner = (int)PrgConstants.GetRealHeightLayoutSize("15");

            foreach (string vListRowTmp in vListRows)
            {
                StackLayout slTmpRow = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Margin = 0,
                    Padding = 0,
                    Spacing = 0,
                    BackgroundColor = cICVSeatColor_SPACE,
                };

                // The leading 1-high strip takes the wall colour for a row with content and the
                // space colour for an empty row.
                Color vColorText = cICVTextColor_BUSY;
                Color vColorBack = cICVSeatColor_WALL;
                if (string.IsNullOrEmpty(vListRowTmp))
                {
                    vColorBack = cICVSeatColor_SPACE;
                }
                
                slTmpRow.Children.Add( new BoxView()
                {
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = vSeatWidth,
                    HeightRequest = 1,
                    BackgroundColor = vColorBack
                } );
                
                // isCloseLine decides whether a wall strip follows each seat. It starts true, so
                // outside the "rw" layout every seat is followed by a wall strip.
                bool isCloseLine = true;
                // Items are read in pairs of id and type. The loop stops at Length - 1, so an odd
                // trailing item has no type and is skipped; for example, "1;t;2" renders only seat
                // 1.
                string[] vListSeat = vListRowTmp.Split(new string[] { vParamBreak }, StringSplitOptions.None);
                int cnt_seat = 0;
                for (int i = 0; i < vListSeat.Length - 1; i += 2)
                {
                    string vTmpSeatId = vListSeat[i];
                    string vTmpSeatType = vListSeat[i + 1];
                    // Busy status is set from the raw id before the BLANK substitution. A BLANK id
                    // then shows a space and is forced to the BLANK type.
                    bool isBusySeat = (Array.IndexOf(vListFree, vTmpSeatId) < 0);
                    if (vTmpSeatId == cICVSeatType_BLANK)
                    {
                        vTmpSeatId = " ";
                        vTmpSeatType = cICVSeatType_BLANK;
                    }

                    // Per-seat defaults. vSeatPadding becomes the frame's outer margin and
                    // vSeatMargin becomes the label's margin inside it. Thickness is a struct, so
                    // each seat edits its own copy.
                    double vTmpSeatWidth = vSeatWidth;
                    StackOrientation vTmpSeatStackOrientation = StackOrientation.Vertical;
                    Thickness vSeatMargin = 0;
                    Thickness vSeatPadding = vSeatBreakCorner;

                    vColorText = cICVTextColor_BUSY;
                    vColorBack = cICVSeatColor_BUSY;
                    if (!isBusySeat)
                    {
                        vColorText = cICVTextColor_FREE;
                        vColorBack = cICVSeatColor_FREE;
                    }

                    // Only the "rw" transport applies type-specific shapes. For any other value,
                    // including empty, every seat keeps the default size and the busy or free
                    // colour, BLANK seats included.
                    if (vParamTransport == "rw")
                    {
                        switch (vTmpSeatType)
                        {
                            case cICVSeatType_BLANK: // Пустое место
                                vColorBack = cICVSeatColor_SPACE;
                                isCloseLine = false;
                                break;
                            // LUX sets the width to 1.5 times the seat width and the right frame
                            // margin to corner plus one seat width. With a seat width of 80 and a
                            // corner of 15, that gives a 120-wide frame followed by 95 of space.
                            case cICVSeatType_LUX: // Кресло с отступом справа
                                vSeatMargin.Bottom = 2 * vSeatBreakWidth;
                                vTmpSeatWidth = 1.5 * vSeatWidth;
                                vSeatPadding.Right = vSeatBreakCorner + vSeatWidth;
                                // Types v, t and b toggle isCloseLine. In a row like "1;t;2;b",
                                // the first seat gets no wall strip and the second does, so one
                                // partition follows the pair. Types x, d, r, n and u clear the
                                // flag, and an unknown type leaves it unchanged.
                                isCloseLine = !isCloseLine;
                                break;
                            case cICVSeatType_TOP: // Кресло с отступом сверху
                                vSeatMargin.Top = 2 * vSeatBreakWidth;
                                vTmpSeatWidth = 1.3 * vSeatWidth;
                                isCloseLine = !isCloseLine;
                                break;
                            case cICVSeatType_BOTTOM: // Кресло с отступом снизу
                                vSeatMargin.Bottom = 2 * vSeatBreakWidth;
                                vTmpSeatWidth = 1.3 * vSeatWidth;
                                isCloseLine = !isCloseLine;
                                break;
                            // Types d and r lay the label's panel out horizontally and offset the
                            // label by one break height at the bottom or the top.
                            case cICVSeatType_DIRECT: // Кресло смотрит вниз (багажник)
                                vSeatMargin.Bottom = vSeatBreakHight;
                                vTmpSeatStackOrientation = StackOrientation.Horizontal;
                                isCloseLine = false;
                                break;
                            case cICVSeatType_REAR: // Кресло смотрит вверх и назад (полка)
                                vSeatMargin.Top = vSeatBreakHight;
                                vTmpSeatStackOrientation = StackOrientation.Horizontal;
                                isCloseLine = false;
                                break;
                            case cICVSeatType_RIGHT: // Кресло с отступом с правой стороны
                                vSeatMargin.Right = vSeatBreakWidth;
                                isCloseLine = false;
                                break;
                            case cICVSeatType_LEFT: // Кресло с отступом с левой стороны
                                vSeatMargin.Left = vSeatBreakWidth;
                                isCloseLine = false;
                                break;
                        }
                    }

                    // CornerRadius and Padding both use the corner size, so the content sits inset
                    // from the rounded edge by that amount.
                    Frame frSeat = new Frame()
                    { // Рамка вокруг места
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = vColorBack,
                        BorderColor = Color.Transparent,
                        HasShadow = false,
                        CornerRadius = vSeatBreakCorner,
                        WidthRequest = vTmpSeatWidth,
                        HeightRequest = vSeatHight,
                        Margin = vSeatPadding,
                        Padding = vSeatBreakCorner
                    };
                    frSeat.Content = new StackLayout()
                    { // Панель с текстом (горизонтально для типов "d" и "r")
                        BackgroundColor = Color.FromHex(PrgConstants.GetMessageSelect("CentralPanel_Icon")),   // прозрачность - для установки цветов границ
                        Orientation = vTmpSeatStackOrientation,
                        VerticalOptions = LayoutOptions.Start,
                        WidthRequest = vTmpSeatWidth,
                        HeightRequest = vSeatHight,
                        Margin = 0,
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        { // Текст с номером места
                            new Label()
                            {
                                // The label carries the same background as the frame, so the
                                // status colour covers the whole seat when it is built.
                                BackgroundColor = vColorBack,
                                TextColor = vColorText,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = vSeatMargin,
                                Text = vTmpSeatId
                            }
                        }
                    };
                    slTmpRow.Children.Add(frSeat);
                    if (isCloseLine)
                    { // Закрываем сиденье - рисуем перегородку
                        slTmpRow.Children.Add(new BoxView()
                        {
                            VerticalOptions = LayoutOptions.Start,
                            WidthRequest = vSeatWidth,
                            HeightRequest = 1,
                            BackgroundColor = cICVSeatColor_WALL,
                        });
                    }

                    // Определяем возможность выбора места
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // BLANK seats still get a recognizer but no handler, so tapping them does
                    // nothing. vTmpSeatId and frSeat are declared inside the loop body, so each
                    // lambda captures its own seat's id and frame.
                    if ( vTmpSeatType != cICVSeatType_BLANK )
                    {
                        if (!isBusySeat)
                        { // Выбираем свободное место
                            tapGestureRecognizer.Tapped += (s, e) => DoOnFreeClicked(vTmpSeatId, frSeat);
                        }
                        else
                        { // Это занятое место
                            tapGestureRecognizer.Tapped += (s, e) => DoOnBusyClicked(vTmpSeatId);
                        }
                    }
                    frSeat.GestureRecognizers.Add(tapGestureRecognizer);
                    cnt_seat++;

                }

                // If the last seat processed left isCloseLine false, a wall strip aligned to the
                // row's end is appended to close the row. An empty row keeps the flag true and
                // gets no strip.
                if (!isCloseLine)
                {  // Выставляем закрывающую полку
                    slTmpRow.Children.Add(new BoxView()
                    {
                        VerticalOptions = LayoutOptions.End,
                        WidthRequest = vSeatWidth,
                        HeightRequest = 1,
                        BackgroundColor = cICVSeatColor_WALL,
                    });
                }

                slCarSchema.Children.Add(slTmpRow);
                vListSeat = null;
            }
        }

        // Событие нажатия на ЗАНЯТОЕ место
        private void DoOnBusyClicked(string vSeatId)
        {
            // Busy-seat tap: shows the localized message with the seat id through
            // EntryPage.ShowMessage, passing ElementPrompt alongside it. The selection state is
            // not touched.
            if (isActive) return;
            isActive = true;

            // Вывод окна с сообщением об ошибке
            EntryPage.ShowMessage(string.Format(LocalesClass.GetMessage("MsgErr_SeatIsBusy"), vSeatId), ElementPrompt);

            isActive = false;
        }

        // Событие нажатия на свободное место
        private void DoOnFreeClicked(string vSeatId, Frame vSeatFrame)
        {
            // Toggle logic: an unselected seat is added and painted WANT, unless vSeatsSelected
            // already holds vParamMax ids; a selected seat is removed and painted FREE. With
            // vParamMax 2 and seats 1 and 2 chosen, tapping 3 only shows the limit message, while
            // tapping 1 frees a slot.
            if (isActive) return;
            isActive = true;

            // Фиксируем выбор 
            int find_index = vSeatsSelected.IndexOf(vSeatId);
            if (find_index < 0)
            { // Новый выбор
                if (vSeatsSelected.Count >= vParamMax)
                { // Выбрано максимальное число сидений! Больше не нужно!
                    EntryPage.ShowMessage(string.Format(LocalesClass.GetMessage("MsgErr_TooManySeats"), ElementPrompt, vParamMax), ElementPrompt);
                }
                else
                {
                    vSeatsSelected.Add(vSeatId);
                    vSeatFrame.BackgroundColor = cICVSeatColor_WANT;
                }
            }
            else
            { // Уже выбрано ранее! Отменяем!
                vSeatsSelected.RemoveAt(find_index);
                vSeatFrame.BackgroundColor = cICVSeatColor_FREE;
            }

            // After every toggle, vOutRow mirrors vSeatsSelected as a fresh array in selection
            // order, or is null when nothing is selected.
            if (vSeatsSelected.Count == 0)
            { // Отменили все выборы! 
                vOutRow = null;
            }
            else
            {
                vOutRow = vSeatsSelected.ToArray();
            }

            isActive = false;
        }

        // Получение результата
        public string GetValue()
        {
            // GetValue refreshes vOutRow the same way. Its return value is vInputValue as stored
            // by SetValue, including any row break appended there, so the chosen seats are exposed
            // only through vOutRow.
            if (vSeatsSelected.Count == 0)
            { // Отменили все выборы! 
                vOutRow = null;
            }
            else
            {
                vOutRow = vSeatsSelected.ToArray();
            }

            // Возвращает входное значение
            return vInputValue;
        }
    }
}
