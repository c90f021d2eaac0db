/*
 * Defines the catalogue of command-line commands and turns a raw argument array into a command
 * name plus a dictionary of parameter values. ObterComandoDecodificado matches args[0] against the
 * catalogue from ObterListaComandos. It prints help and stops when "-help" appears, and otherwise
 * hands the command to _DecodificarParametros, which reads "-name value" pairs, checks required
 * parameters and checks list values. Every rejection is printed to the console and returned as
 * null rather than thrown, so callers must treat null as "stop". The help texts are rendered from
 * the same catalogue.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;

namespace BrimeRix.CLI;

public class CLI
{
    public class Comando
    {
        public string Nome { get; set; }
        /// <summary>
        /// Null for commands that take no parameters, such as listarBancos and
        /// excluirTodosSnapshots; every reader in this class substitutes an empty list or uses ?.
        /// so such commands decode to an empty dictionary.
        /// </summary>
        public List<ParametroComando> Parametros { get; set; }

        /// <summary>
        /// Many entries leave this unset, and the help output then shows nothing after the command
        /// name.
        /// </summary>
        public string Ajuda { get; set; }
    }

    /// <summary>
    /// Result of a successful decode: Nome is args[0], and Parametros holds one key per declared
    /// parameter, even for parameters not given on the command line (null, or false for booleans).
    /// </summary>
    public class ComandoDecodificado
    {
        public string Nome { get; set; }
        public Dictionary<string, object> Parametros { get; set; }
    }

    /// <summary>
    /// Decides how _DecodificarParametros reads a value: BOOLEANO is a bare flag with no following
    /// value, STRING and LISTA take the next argument as text, and INTEIRO parses it with
    /// int.Parse.
    /// </summary>
    public enum TipoParametro
    {
        /// <summary>
        /// Zero is also the enum default, so a parameter with no Tipo set, such as drive under
        /// loginIntranet, is read as a string.
        /// </summary>
        STRING = 0,
        INTEIRO = 1,
        BOOLEANO = 2,
        LISTA = 3
    }

    public class ParametroComando
    {
        public string Nome { get; set; }
        public TipoParametro Tipo { get; set; }
        public string Ajuda { get; set; }
        /// <summary>
        /// A required parameter whose value decodes to null rejects the whole command; booleans
        /// decode to true or false and so never fail this check.
        /// </summary>
        public bool Obrigatorio { get; set; }
        /// <summary>
        /// Read only for LISTA parameters, where the given value must equal one entry exactly, with
        /// the same case.
        /// </summary>
        public List<string> ValoresPossiveis { get; set; }
    }

    public class ArgumentosCLIInvalidosException : Exception
    {
        public ArgumentosCLIInvalidosException(string msg) : base(msg)
        {
        }
    }

    /// <summary>
    /// Builds a new list on every call, so callers cannot alter a shared catalogue. Command names
    /// are matched exactly against args[0], and each parameter Nome becomes the flag "-" + Nome.
    /// Parameter names must be unique within a command, because two parameters with the same name
    /// would read the same flag and share one dictionary key.
    /// </summary>
    public static List<Comando> ObterListaComandos()
    {
        return new List<Comando>
        {
            new Comando
            {
                Nome = "listarBancos",
                Parametros = null,
                Ajuda = "Listar todos os bancos cadastrados no sistema"
            },
            new Comando
            {
                Nome = "baixarBanco",
                Ajuda = "Baixa e restaura um banco",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        // Read from "-codigoBanco <value>"; flag matching is exact and
                        // case-sensitive.
                        Nome = "codigoBanco",
                        Ajuda = "Código do banco a ser baixado",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false
                    },
                    new ParametroComando()
                    {
                        Nome = "nomeBanco",
                        Ajuda = "Nome do banco a ser baixado",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false
                    }
                }
            },
            new Comando
            {
                Nome = "loginIntranet",
                Ajuda = "Realiza login na intranet",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        // No Ajuda here, so the help line shows "usuario:  (STRING)".
                        Nome = "usuario", Tipo = TipoParametro.STRING, Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "senha", Tipo = TipoParametro.STRING, Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "drive",
                        Ajuda = "Drive onde os dados do BrimeRix serao armazenados (c,d,e, etc)",
                        Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "configurarConexaoLocal",
                Ajuda =
                    "Configura a conexao com o SQL Server que sera usado para trabalhar com os bancos. Geralmente uma conexao local",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "usuario", Tipo = TipoParametro.STRING, Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "host", Tipo = TipoParametro.STRING, Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "senha", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "restaurar",
                Ajuda = "Restaura um banco a partir de seu codigo",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        // Neither codigoBanco nor nome is required by decoding, so a call may
                        // carry both, one or neither; only nomeLocal is enforced.
                        Nome = "codigoBanco",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false
                    },
                    new ParametroComando()
                    {
                        Nome = "nome",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false
                    },
                    new ParametroComando()
                    {
                        Nome = "nomeLocal", Tipo = TipoParametro.STRING, Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "excluirBak", Tipo = TipoParametro.BOOLEANO, Obrigatorio = false
                    },
                    new ParametroComando()
                    {
                        Nome = "naoExtrairSeArquivoBakExistir", Tipo = TipoParametro.BOOLEANO, Obrigatorio = false
                    }
                }
            },
            new Comando
            {
                Nome = "restaurarTodosBancos",
                Ajuda = "Restaura todos os bancos",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        // "-identificador codigo" passes the list check, while "-identificador
                        // Codigo" is rejected because the comparison is exact.
                        Nome = "identificador", Tipo = TipoParametro.LISTA, ValoresPossiveis = new List<string>()
                        {
                            "nome", "codigo"
                        },
                        Obrigatorio = true,
                        Ajuda = "Identifiacdor a ser usado durante a restauracao do banco. Valores possiveis: nome, codigo"
                    },
                    new ParametroComando()
                    {
                        Nome = "somenteBancosQuePodemSerCopiados",
                        Tipo = TipoParametro.BOOLEANO,
                        Obrigatorio = false,
                        Ajuda = "Restaura apenas bancos que podem ser copiados"
                    }
                },
            },
            new Comando
            {
                Nome = "bancoExisteLocalmente",
                Ajuda = "Verifica se um banco existe no SQL Server local",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                },
            },
            new Comando
            {
                Nome = "snapshotExisteLocalmente",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "obterDadosBanco",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "codigo",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false,
                    },
                    new ParametroComando()
                    {
                        Nome = "nome",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false,
                    },
                    new ParametroComando()
                    {
                        Nome = "codigoExterno",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false,
                    }
                }
            },
            new Comando
            {
                Nome = "restaurarSnapshot",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "criarSnapshot",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "excluirTodosSnapshots"
            },
            new Comando
            {
                Nome = "excluirBanco",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "snapshotEstaEmEstadoRestoring",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "bancoEstaEmEstadoRestoring",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "alterarBanco",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeBanco", Tipo = TipoParametro.STRING, Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "descricaoAlteracao", Tipo = TipoParametro.STRING, Obrigatorio = true
                    }
                }
            },
            new Comando
            {
                Nome = "listarArquivosS3",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        // Declared as STRING rather than BOOLEANO, so it needs a value after the
                        // flag; a bare "-somenteZip" as the last argument decodes to null.
                        Nome = "somenteZip",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = false
                    }
                }
            },
            new Comando
            {
                Nome = "excluirArquivoS3",
                Parametros = new List<ParametroComando>()
                {
                    new ParametroComando()
                    {
                        Nome = "nomeArquivo",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = true
                    },
                    new ParametroComando()
                    {
                        Nome = "chave",
                        Tipo = TipoParametro.STRING,
                        Obrigatorio = true
                    }
                }
            },
        };
    }


    /// <summary>
    /// Checks run in a fixed order: no arguments prints the general help, an unknown name prints
    /// "not found", "-help" prints that command's help, and only then are parameters decoded. So
    /// "restaurar -help" shows help even though the required nomeLocal is missing.
    /// </summary>
    public static ComandoDecodificado ObterComandoDecodificado(string[] args)
    {
        if (args == null || args.Count() == 0)
        {
            System.Console.WriteLine(ObterAjudaComandosExistentes());
            return null;
        }

        var nomeComando = args[0];

        // The first argument must equal a catalogue name exactly, including case.
        var comando = ObterListaComandos().FirstOrDefault(c => c.Nome == nomeComando);

        if (comando == null)
        {
            System.Console.WriteLine($"Comando {nomeComando} não encontrado");
            return null;
        }

        // Checked only after the command is found, so "xyz -help" reports an unknown command
        // instead of showing help.
        if (_SolicitadaAjuda(args))
        {
            System.Console.WriteLine(ObterAjudaDoComando(nomeComando));
            return null;
        }

        var parametros = _DecodificarParametros(comando, args);

        // Null here means the reason has already been printed.
        if (parametros == null)
        {
            return null;
        }

        return new ComandoDecodificado()
        {
            Nome = nomeComando,
            Parametros = parametros
        };
    }

    /// <summary>
    /// Searches the whole array, so "-help" given as a parameter value also triggers help.
    /// </summary>
    public static bool _SolicitadaAjuda(string[] args)
    {
        return Array.IndexOf(args, "-help") != -1;
    }

    /// <summary>
    /// Each declared parameter is located with Array.IndexOf over all arguments, so flags may
    /// appear in any order. Example: ["baixarBanco", "-nomeBanco", "x"] yields {codigoBanco: null,
    /// nomeBanco: "x"}. Undeclared flags are ignored. The result is null after printing the reason
    /// when a required value is missing or a list value is not allowed.
    /// </summary>
    public static Dictionary<string, object> _DecodificarParametros(Comando comando, string[] args)
    {
        Func<ParametroComando, object> obterValor = (ParametroComando parametro) =>
        {
            // Only the first occurrence counts, so a repeated flag keeps its first value.
            var indiceDoValor = Array.IndexOf(args, "-" + parametro.Nome);

            // Booleans are presence flags: they never consume the next argument and never decode
            // to null.
            if (indiceDoValor == -1 && parametro.Tipo == TipoParametro.BOOLEANO) return false;

            if (indiceDoValor != -1 && parametro.Tipo == TipoParametro.BOOLEANO) return true;

            // A flag given as the last argument has no value, as if it were missing.
            if (indiceDoValor == -1 || indiceDoValor + 1 == args.Length) return null;

            // The next argument is taken as it stands, even if it looks like a flag. ["restaurar",
            // "-nomeLocal", "-excluirBak"] gives nomeLocal "-excluirBak" and also excluirBak true.
            var valor = args[indiceDoValor + 1];

            if (parametro.Tipo == TipoParametro.STRING || parametro.Tipo == TipoParametro.LISTA)
            {
                return valor;
            }

            // Only INTEIRO reaches here; a non-numeric or out-of-range value throws from int.Parse
            // instead of returning null like the other failures.
            return int.Parse(valor);
        };


        // Folds the parameters into an immutable dictionary and copies it into a mutable
        // Dictionary, so every declared name is present as a key and the lookups below cannot
        // miss.
        var parametros = (comando.Parametros ?? new List<ParametroComando>())
            .Aggregate(ImmutableDictionary<string, object>.Empty,
                (dicionario, parametroAtual) => dicionario.Add(parametroAtual.Nome, obterValor(parametroAtual)))
            .ToDictionary(x => x.Key, x => x.Value);

        // The query is lazy and is evaluated again by Count and by the foreach below; both passes
        // see the same dictionary, so they agree.
        var parametrosObrigatoriosNaoInformados =
            (comando.Parametros ?? new List<ParametroComando>())
            .Where(p => p.Obrigatorio && parametros[p.Nome] == null)
            .Select(p => p.Nome);

        if (parametrosObrigatoriosNaoInformados.Count() > 0)
        {
            System.Console.WriteLine("Parâmetros obrigatórios não informados:");
            foreach (var parametro in parametrosObrigatoriosNaoInformados)
            {
                System.Console.WriteLine(parametro);
            }

            return null;
        }

        // A LISTA value that is null or empty skips the list check; a missing optional list
        // parameter is accepted, while a missing required one was already rejected above.
        var parametrosComValoresForaDaLista = (comando.Parametros ?? new List<ParametroComando>())
            .Where(p => p.Tipo == TipoParametro.LISTA && !string.IsNullOrEmpty(parametros[p.Nome]?.ToString()))
            .Select(p =>
            {
                var valor = parametros[p.Nome].ToString();
                // IndexOf returns -1 for a value not in ValoresPossiveis; such parameters are kept
                // and allowed ones become null, which the next Where removes.
                return p.ValoresPossiveis.IndexOf(valor) <= -1 ? p : null;
            })
            .Where(p => p != null);

        if (parametrosComValoresForaDaLista.Count() > 0)
        {
            foreach (var parametro in parametrosComValoresForaDaLista)
            {
                var valoresPossiveis = string.Join(", ", parametro.ValoresPossiveis);
                System.Console.WriteLine($"Valores possiveis para parametro {parametro.Nome}: {valoresPossiveis}");
            }

            return null;
        }

        return parametros;
    }

    /// <summary>
    /// Produces one "nome: ajuda" line per catalogue entry, in catalogue order; entries without
    /// Ajuda end right after the colon.
    /// </summary>
    public static string ObterAjudaComandosExistentes()
    {
        var comandosExistentes = ObterListaComandos()
            .Aggregate("", (acc, cur) => acc + cur.Nome + ": " + cur.Ajuda + "\n");

        return "Comandos:\n" + comandosExistentes;
    }

    /// <summary>
    /// Expects nomeComando to exist in the catalogue, which ObterComandoDecodificado has already
    /// checked. Each section is null only when Parametros is null, which shows "Não há". If the
    /// command has parameters but none of one kind, Aggregate returns its empty seed, so
    /// bancoExisteLocalmente shows a blank optional section rather than "Não há".
    /// </summary>
    public static string ObterAjudaDoComando(string nomeComando)
    {
        var comando = ObterListaComandos().FirstOrDefault(c => c.Nome == nomeComando);

        var parametrosObrigatorios =
            comando.Parametros?.Where(p => p.Obrigatorio)
                .Aggregate("", (acc, cur) => acc + $"{cur.Nome}: {cur.Ajuda} ({cur.Tipo})\n");

        var parametrosOpcionais =
            comando.Parametros?.Where(p => !p.Obrigatorio)
                .Aggregate("", (acc, cur) => acc + $"{cur.Nome}: {cur.Ajuda} ({cur.Tipo})\n");

        // The regex in Multiline mode strips leading spaces and tabs from every line after
        // interpolation, which removes the verbatim string's source indentation.
        var textoAjuda =
            $@"
                Comando {nomeComando}

                {comando.Ajuda}

                Parâmetros obrigatórios:
                {parametrosObrigatorios ?? "Não há"}

                Parâmetros opcionais:
                {parametrosOpcionais ?? "Não há"}
            "
            .Pipe(r => Regex.Replace(r, @"^[ \t]+", string.Empty, RegexOptions.Multiline));
        return textoAjuda;
    }
}
