using System;

namespace Starter.Library.CO.Lib
{
    /// <summary>
    /// Classe de controle de exceções do usuário
    /// </summary>
    public sealed class ExceptionCO : Exception
    {
        public ExceptionCO(string message) : base(message) { }
    }
}
