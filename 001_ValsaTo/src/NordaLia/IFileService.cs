/*
 * Declares saving a named picture stream to a location that defaults to "temp".
 */
using System.IO;


namespace NordaLia
{
    /// <summary>
    /// Сохранение изображения
    /// </summary>
    public interface IFileService
    {      
        void SavePicture(string name, Stream data, string location = "temp");      
    }
}
