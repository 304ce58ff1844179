-- The control database: the namespaces registered on this machine and their connections.
CREATE TABLE databaseconnection (
    databaseconnectionid serial PRIMARY KEY,
    databaseconnectionstring text,
    name text,
    standardquerytimeout int DEFAULT 30,
    isencrypted bool DEFAULT false
);

CREATE TABLE namespace (
    namespaceid serial PRIMARY KEY,
    namespace text UNIQUE,
    clientid int,
    schedulejobs bool,
    executeworkflows bool,
    databaseconnectionid int REFERENCES databaseconnection
);
