namespace BrimeRix.Utils
{
    /// <summary>
    /// Representa o status de uma operacao
    /// </summary>
    public enum StatusOperacao
    {
        /// <summary>
        /// As the first member, SUCESSO is the default value. The CLI maps only SUCESSO to exit
        /// code 0.
        /// </summary>
        SUCESSO,
        ERRO
    }
}
