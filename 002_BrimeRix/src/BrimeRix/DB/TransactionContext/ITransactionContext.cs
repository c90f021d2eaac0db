/*
 * Begins a transaction on a BrimeRixDBContext, then commits it or rolls it back.
 */
namespace BrimeRix.DB.TransactionContext;

public interface ITransactionContext
{
    void BeginTransaction(BrimeRixDBContext dbContext);

    void Commit();

    void Rollback();
}
