namespace Starter.Library.BO.Remote
{
    /// <summary>
    /// Dados do terminal enviados ao servidor remoto
    /// </summary>
    internal interface ITerminal
    {
        string Code { get; set; }
        string Document { get; set; }
        string Version { get; set; }
    }
}
