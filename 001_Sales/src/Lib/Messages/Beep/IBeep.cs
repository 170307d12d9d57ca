namespace Starter.Sales.Lib.Messages.Beep
{
    internal interface IBeep
    {
        void Play(uint frequence, int time);

        void Stop();
    }
}
