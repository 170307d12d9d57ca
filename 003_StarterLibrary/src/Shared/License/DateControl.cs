using System;
using Starter.Library.CO.General;

namespace Starter.Shared.License
{
    /// <summary>
    /// Controle de data: o relógio da máquina não pode estar atrás da última atualização remota da licença
    /// </summary>
    public static class DateControl
    {
        public static bool ValidateDate()
        {
            var lastRemoteSync = InternalCO.GetValue(InternalCO.EInternal.LastRemoteSync);
            if (string.IsNullOrEmpty(lastRemoteSync)) return true;
            return DateTime.Now >= Convert.ToDateTime(lastRemoteSync);
        }
    }
}
