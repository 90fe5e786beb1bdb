/*
 * Lets a view model ask its window to close without knowing the window's type.
 */
namespace DbDoc.PowerDoc
{
    internal interface IRequestClose
    {
        void CloseMe();
    }
}
