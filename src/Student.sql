CREATE TABLE Student (Name varchar(20), Phone varchar(20), SUID varchar(20));
