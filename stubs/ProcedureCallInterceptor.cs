// Stand-in for SQL Server's procedure-call form, which MariaDB lacks: a command that is a bare
// procedure name followed by parameters ("FetchHouses @p0") is rewritten into MariaDB's form
// ("CALL FetchHouses(@p0)"). Any other command passes unchanged.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace ObdaLin.Stubs
{
    public class ProcedureCallInterceptor : DbCommandInterceptor
    {
        private static readonly Regex procedureCall = new Regex(@"^\s*(\w+)\s+(@\w+(?:\s*,\s*@\w+)*)\s*$");

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            command.CommandText = procedureCall.Replace(command.CommandText, "CALL $1($2)");
            return result;
        }
    }
}
