/*
 * Interface whose implementers receive a message string through DisplayMessage.
 */
namespace DraviMex
{
    public interface IToastMessage
    {
        void DisplayMessage(string message);
    }
}
