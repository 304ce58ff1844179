-- A namespace's own database, and what a remote server's database holds.
CREATE TABLE client (
    clientid int PRIMARY KEY,
    namespace text
);

CREATE TABLE users (
    userid serial PRIMARY KEY,
    username text UNIQUE,
    password text
);

CREATE TABLE role (
    roleid serial PRIMARY KEY,
    shortname text
);

CREATE TABLE feature (
    featureid serial PRIMARY KEY,
    shortname text
);

CREATE TABLE featurerole (
    featureid int,
    roleid int,
    isactive bool,
    PRIMARY KEY (featureid, roleid)
);

CREATE TABLE dfversion (
    versionnumber int PRIMARY KEY
);
