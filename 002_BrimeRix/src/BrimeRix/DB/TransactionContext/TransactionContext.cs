using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore.Storage;

namespace BrimeRix.DB.TransactionContext;

/// <summary>
/// Nested transactions over one EF Core transaction. The stack holds nesting depth; only the
/// outermost Commit commits, and after a Rollback any new nested Begin throws until depth returns
/// to zero.
/// </summary>
public class TransactionContext : ITransactionContext
{
    private ImmutableStack<int> stack;
    private IDbContextTransaction transaction;
    private bool rolledback = false;
    private BrimeRixDBContext dBContext;

    public void BeginTransaction(BrimeRixDBContext dBContext)
    {
        if (!dBContext.Database.CanConnect())
            throw new Exception("Não foi possível estabelecer conexão com o banco de dados. Verifique as configurações de conexão.");
        
        // The first context passed is kept; later calls reuse it.
        this.dBContext = this.dBContext ?? dBContext;
        stack = stack == null ? ImmutableStack<int>.Empty : stack;
        int state = stack.IsEmpty ? 0 : stack.Peek();
        // The rolled-back flag only matters while nested; at depth zero a new outer transaction
        // starts clean.
        rolledback = state != 0 && rolledback;
        if (rolledback)
        {
            throw new TransactionContextRolledbackException();
        }

        // Only depth zero opens a real database transaction, after releasing the previous one; inner
        // levels share it.
        if (state == 0) transaction?.Dispose();
        transaction = state == 0 ? dBContext.Database.BeginTransaction() : transaction;
        stack = stack.Push(state + 1);
    }

    public void Commit()
    {
        // Commit without a matching Begin throws, because popping an empty stack throws.
        stack = stack.Pop();
        int state = stack.IsEmpty ? 0 : stack.Peek();
        if (state == 0)
        {
            transaction.Commit();
        }
    }

    public void Rollback()
    {
        // Rolling back before any Begin, or past the outermost level, does nothing. Each Rollback
        // leaves one level; only the first rolls the database transaction back.
        if (transaction == null || stack.IsEmpty)
        {
            return;
        }

        stack = stack.Pop();
        if (rolledback)
        {
            return;
        }

        transaction.Rollback();
        rolledback = true;
    }
}

public class TransactionContextRolledbackException : Exception
{
    public TransactionContextRolledbackException() { }
}
