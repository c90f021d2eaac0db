/*
 * Creates the Usuario, Banco, ArquivoBanco and LogData tables with raw SQL Server statements sent
 * through migrationBuilder.Sql instead of EF's table builder. Each CREATE is guarded by a lookup
 * in INFORMATION_SCHEMA.TABLES, so applying the migration to a database that already holds some of
 * these tables creates only the missing ones. Banco references itself through BancoPaiId, and
 * ArquivoBanco references Banco through BancoId.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using BrimeRix.DB;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace BrimeRix.Migrations
{
    /// <summary>
    /// Binds the migration to BrimeRixDBContext; EF orders migrations by the id string, so the
    /// timestamp prefix places it before later ones.
    /// </summary>
    [DbContext(typeof(BrimeRixDBContext))]
	[Migration("20230507100000_CriarTabelas_Usuario_Banco_ArquivoBanco_LogData")]
    public class CriarTabelas_Usuario_Banco_ArquivoBanco_LogData_20230507100000 : Migration
    {
        /// <summary>
        /// The tables the later migrations alter, with only the columns they do not add. Each one
        /// is created only if absent.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The checks match TABLE_NAME only, so a same-named table in any schema skips its
            // CREATE. Banco is created before ArquivoBanco because the latter's foreign key needs
            // Banco to exist.
            migrationBuilder.Sql(@"
				if not exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'Usuario')
				CREATE TABLE Usuario (
					Oid INT NOT NULL,
					Nome nvarchar(200) NULL,
					CONSTRAINT Usuario_PK PRIMARY KEY (Oid)
				);

				if not exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'Banco')
				CREATE TABLE Banco (
					Id INT IDENTITY(1,1) NOT NULL,
					Codigo varchar(10) NOT NULL,
					Nome nvarchar(200) NOT NULL,
					Descricao nvarchar(max) NULL,
					BancoPaiId INT NULL,
					CriadoEm datetime NULL,
					CONSTRAINT Banco_PK PRIMARY KEY (Id),
					CONSTRAINT FK_Banco_BancoPaiId_Banco FOREIGN KEY (BancoPaiId) REFERENCES Banco (Id)
				);

				if not exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'ArquivoBanco')
				CREATE TABLE ArquivoBanco (
					Id INT IDENTITY(1,1) NOT NULL,
					BancoId INT NOT NULL,
					NomeArquivo nvarchar(200) NOT NULL,
					CriadoEm datetime NULL,
					CONSTRAINT ArquivoBanco_PK PRIMARY KEY (Id),
					CONSTRAINT FK_ArquivoBanco_BancoId_Banco FOREIGN KEY (BancoId) REFERENCES Banco (Id)
				);

				if not exists (select 1 from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'LogData')
				CREATE TABLE LogData (
					Id INT IDENTITY(1,1) NOT NULL,
					CriadoEm datetime NULL,
					UsuarioId INT NULL,
					Mensagem nvarchar(max) NULL,
					CONSTRAINT LogData_PK PRIMARY KEY (Id)
				);
			");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
