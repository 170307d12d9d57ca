using System;
using System.IO;

namespace Starter.Library.CO.Lib
{
    /// <summary>
    /// Classe para escrita de logs do sistema em arquivos .txt
    /// </summary>
    public static class LogManager
    {
        #region Métodos Públicos

        /// <summary>
        /// Escreve no log a mensagem da exceção capturada
        /// </summary>
        /// <param name="ex">exceção capturada</param>
        public static void Write(Exception ex)
        {
            Write(string.Format("Exception: {0}\n{1}", ex.Message, ex.StackTrace));
        }

        /// <summary>
        /// Escreve no log qualquer mensagem para mapeamento
        /// </summary>
        /// <param name="message">informação a ser gravado</param>
        public static void Write(string message)
        {
            try
            {
                // Define o local do arquivo de log
                string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", string.Format("Starter_{0:yyyy-MM-dd}.txt", DateTime.Now));

                // Escreve a mensagem no log do dia atual
                using (StreamWriter sw = new StreamWriter(filename, true))
                {
                    sw.WriteLine(string.Format("[{0}] {1}", DateTime.Now.ToString(), message));
                }
            }
            catch { } // Não exibe exceção em tela quando não pode escrever no arquivo
        }

        /// <summary>
        /// Cria a pasta de logs, caso não exista
        /// </summary>
        public static void InitFolder()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch { }
        }

        /// <summary>
        /// Remove os arquivos com mais de 1 mês
        /// </summary>
        public static void RemoveOldFiles()
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                foreach (string filename in Directory.GetFiles(path))
                {
                    FileInfo file = new FileInfo(filename);
                    if (file.LastAccessTime < DateTime.Now.AddMonths(-1))
                    {
                        file.Delete();
                    }
                }
            }
            catch { }
        }

        #endregion
    }
}
