// Stands in for the bank server's document printing: a print… call keeps a document made from the
// state (Printing.Print), a printSend… call also "e-mails" it (State.Outbox and a line on stdout),
// and GET /ib2/printjpg/<name> and /ib2/print/<name> give it as a JPEG picture or a PDF, with no
// session: the name is the access token. Text is drawn with SkiaSharp in a typeface found by
// fontconfig for Cyrillic letters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace BankServer
{
    public static class Printing
    {
        const float Size = 16, Line = 24, Margin = 40, JpegWidth = 800, PdfWidth = 595, PdfHeight = 842;
        static readonly SKTypeface Face = SKFontManager.Default.MatchCharacter('Ж') ?? NoFont();

        static SKTypeface NoFont()
        {
            Console.Error.WriteLine("BankServer: fontconfig finds no font with Cyrillic letters (fonts-dejavu-core); documents will have no text");
            return SKTypeface.Default;
        }

        /// <summary>Keeps the document and answers its name; for printSend… also sends it to emailrec.</summary>
        public static JObject Print(Request r, string title, List<string> lines)
        {
            bool send = r["appdata[method]"].Contains("Send");
            string to = r["emailrec"].Trim();
            if (send && (to.IndexOf('@') <= 2 || to.Length < 5))
                return J.Error("Неверный адрес электронной почты");
            lines.InsertRange(0, new[] { "Клиент: " + r.Client.Fio, "ИНН: " + r.Client.inn, "" });
            var d = r.State.AddDocument(r.Client, title, lines);
            if (send)
            {
                r.State.Outbox.Add(new Mail { clientid = r.Client.id, to = to, document = d.name, title = title });
                Console.WriteLine("Mail to " + to + ": " + title + " (" + d.name + ")");
            }
            return J.Ok(new { name = d.name });
        }

        /// <summary>1534050, "UAH" → "15 340,50 UAH".</summary>
        public static string Money(long minor, string iso) =>
            (minor < 0 ? "-" : "") + (Math.Abs(minor) / 100).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(',', ' ') + "," + (Math.Abs(minor) % 100).ToString("00") + " " + iso;

        /// <summary>dd.MM.yyyy to a date (DateTime.MinValue when it does not parse).</summary>
        public static DateTime Date(string s) =>
            DateTime.TryParseExact(s, "dd.MM.yyyy", null, System.Globalization.DateTimeStyles.None, out var d) ? d : DateTime.MinValue;

        /// <summary>GET /ib2/printjpg/<name> or /ib2/print/<name>.</summary>
        public static void Serve(BankState state, HttpListenerContext ctx, string path)
        {
            bool jpg = path.StartsWith("/ib2/printjpg/");
            string name = path.Substring(jpg ? "/ib2/printjpg/".Length : "/ib2/print/".Length);
            Document d;
            lock (state) state.Documents.TryGetValue(name, out d);
            byte[] data = d == null ? System.Text.Encoding.UTF8.GetBytes("not found") : jpg ? Jpeg(d) : Pdf(d);
            ctx.Response.StatusCode = d == null ? 404 : 200;
            ctx.Response.ContentType = d == null ? "text/plain" : jpg ? "image/jpeg" : "application/pdf";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        /// <summary>The title, the date made and the lines, each wrapped to the width.</summary>
        static List<string> Layout(Document d, SKFont font, float width)
        {
            var all = new List<string> { d.title, "Сформирован: " + d.date, "" };
            foreach (var line in d.lines)
            {
                string rest = line;
                while (font.MeasureText(rest) > width)
                {
                    int n = rest.Length - 1;
                    while (n > 1 && font.MeasureText(rest.Substring(0, n)) > width) n--;
                    int sp = rest.LastIndexOf(' ', n - 1);
                    if (sp > 0) n = sp;
                    all.Add(rest.Substring(0, n));
                    rest = rest.Substring(n).TrimStart();
                }
                all.Add(rest);
            }
            return all;
        }

        static void Draw(SKCanvas canvas, SKFont font, IEnumerable<string> lines, bool first)
        {
            using (var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true })
            using (var big = new SKFont(Face, Size + 4))
            {
                float y = Margin + Size;
                int i = 0;
                foreach (var l in lines)
                {
                    canvas.DrawText(l, Margin, y, first && i++ == 0 ? big : font, paint);
                    y += Line;
                }
            }
        }

        public static byte[] Jpeg(Document d)
        {
            using (var font = new SKFont(Face, Size))
            {
                var lines = Layout(d, font, JpegWidth - 2 * Margin);
                using (var surface = SKSurface.Create(new SKImageInfo((int)JpegWidth, (int)(2 * Margin + lines.Count * Line))))
                {
                    surface.Canvas.Clear(SKColors.White);
                    Draw(surface.Canvas, font, lines, true);
                    using (var img = surface.Snapshot())
                    using (var jpg = img.Encode(SKEncodedImageFormat.Jpeg, 90))
                        return jpg.ToArray();
                }
            }
        }

        public static byte[] Pdf(Document d)
        {
            using (var font = new SKFont(Face, Size))
            using (var ms = new MemoryStream())
            {
                var lines = Layout(d, font, PdfWidth - 2 * Margin);
                int perPage = (int)((PdfHeight - 2 * Margin) / Line);
                using (var doc = SKDocument.CreatePdf(ms))
                {
                    for (int p = 0; p * perPage < lines.Count; p++)
                    {
                        Draw(doc.BeginPage(PdfWidth, PdfHeight), font, lines.Skip(p * perPage).Take(perPage), p == 0);
                        doc.EndPage();
                    }
                    doc.Close();
                }
                return ms.ToArray();
            }
        }
    }
}
