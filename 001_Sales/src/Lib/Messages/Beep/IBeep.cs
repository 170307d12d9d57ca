/*
 * A contract for playing a tone at a frequency for a time, and for stopping it.
 */
namespace Starter.Sales.Lib.Messages.Beep
{
    internal interface IBeep
    {
        void Play(uint frequency, int time);

        void Stop();
    }
}
