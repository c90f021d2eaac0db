/*
 * Formats an exception and its chain of inner exceptions as one text, giving each exception's
 * type, message and stack trace. The chain is counted first so the outermost exception gets the
 * highest number. For example, an exception with one inner exception prints "Excecao 2" for itself
 * and then "Excecao 1" for the inner one.
 */
using System;

namespace ElleLia
{
    public class GetCompleteStackTrace
    {

        public static string Execute(Exception exception)
        {
            return ObterLogParaExcecao(exception, CalcularTamanhoStackTrace(exception, 1));
        }

        private static string ObterLogParaExcecao(Exception exception, int indiceExcecao)
        {
            // Recursion stops at null or at an exception that is its own inner exception, matching
            // the stop in the counting method.
            if (exception == null || exception.InnerException == exception)
            {
                return "";
            }

            return $"Excecao {indiceExcecao} => Tipo: {exception.GetType().FullName}, Mensagem: {exception.Message}, StackTrace: {exception.StackTrace}\n{ObterLogParaExcecao(exception.InnerException, indiceExcecao - 1)}";
        }

        private static int CalcularTamanhoStackTrace(Exception exception, int indiceExcecao)
        {
            if (exception == null || exception.InnerException == exception)
            {
                return indiceExcecao - 1;
            }

            return CalcularTamanhoStackTrace(exception.InnerException, indiceExcecao + 1);
        }

    }
}
