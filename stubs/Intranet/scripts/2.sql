CREATE TABLE FichaPA2 (Id int, Valor int);
INSERT INTO FichaPA2 (Id, Valor) VALUES (1, 10);
INSERT INTO FichaPA2 (Id, Valor) VALUES (2, 20);
