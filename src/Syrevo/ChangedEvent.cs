/*
 * Carries one changed character and its sender, with an Accepted flag that starts as true.
 */
namespace Syrevo
{
    internal class ChangedEvent
    {
        public bool Accepted;
        public char KeyChar;
        public object Sender;

        public ChangedEvent(object sender, char newChar)
        {
            Accepted = true;

            KeyChar = newChar;

            Sender = sender;
        }
    }
}
