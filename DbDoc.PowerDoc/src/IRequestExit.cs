/*
 * Lets a view model ask its window to end the application.
 */
namespace DbDoc.PowerDoc
{
    internal interface IRequestExit
    {
        void ExitApplication();
    }
}
