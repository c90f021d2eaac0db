CREATE TABLE FichaPA1 (Id int, Descricao nvarchar(100));
INSERT INTO FichaPA1 (Id, Descricao) VALUES (1, N'aplicada');
