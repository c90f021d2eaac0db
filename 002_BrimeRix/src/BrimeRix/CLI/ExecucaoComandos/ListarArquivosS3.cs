/*
 * Lists S3 files using data from S3.ObterDadosAutenticacaoAWS, optionally keeping only .zip names,
 * and prints each entry and the total size. It then writes the kept entries as indented JSON to a
 * new temp file and returns that same JSON. A use-case error throws instead of returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrimeRix.UseCases.S3;
using BrimeRix.Utils;

namespace BrimeRix.CLI.ExecucaoComandos
{
    public class ListarArquivosS3
    {
        public string _(bool somenteZip)
        {
            var listarArquivosS3 = new UseCases.S3.ListarArquivosS3();

            var dados_aws = S3.ObterDadosAutenticacaoAWS._();
            var ret = listarArquivosS3._(new(), dados_aws);

            if (ret.Erro != null)
            {
                throw new Exception("Erro ao listar arquivos S3: " + ret.Erro.Mensagem);
            }

            // When somenteZip is false every record passes. When it is true, EndsWith is
            // case-sensitive, so a.ZIP is left out.
            List<UseCases.S3.ListarArquivosS3.registro> registros = ret.Resultado.Arquivos.Where(r => !somenteZip || r.NomeArquivo.EndsWith(".zip")).ToList();
            foreach (var registro in registros)
            {
                Console.WriteLine(registro.NomeArquivo + " - " + registro.DataCriacao + " - " + registro.Tamanho + " bytes");
            }

            long totalTamanho = registros.Sum(r => r.Tamanho);
            // Divides by 1024 cubed, so 1610612736 bytes prints as 1.50 GB.
            var totalGigabytes = (totalTamanho / (1024.0 * 1024.0 * 1024.0)); // Converte para gigabytes
            Console.WriteLine($"Total de espaço alocado pelos arquivos: {totalGigabytes:F2} GB");


            // Serializa os registros para JSON
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(registros, Newtonsoft.Json.Formatting.Indented);

            // Cria um caminho para o arquivo temporário no diretório temporário do sistema
            string filePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".json");

            // Salva o JSON em um arquivo
            File.WriteAllText(filePath, json);
            // The temp file stays on disk after the method returns.
            Console.WriteLine("Arquivo JSON salvo em: " + filePath);

            return json;
        }
    }
}
