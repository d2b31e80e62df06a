-- Stand-in for TEntradaSalida's central SQL Server database, on PostgreSQL: the tables that
-- OfflineCache.Refresh* read and RRHHFichadas writes, a shim that answers SQL Server's sys.columns
-- and OBJECT_ID as RefreshLegajoSucursales asks them, and a few sample rows to try the terminal.
-- The l* flags are integers, as SQL Server's bit columns compare with 1.

CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA sys;
CREATE VIEW sys.columns AS
  SELECT attrelid::int AS object_id, attname::citext AS name FROM pg_attribute WHERE attnum > 0 AND NOT attisdropped;
CREATE FUNCTION object_id(text) RETURNS int LANGUAGE sql STABLE AS 'SELECT to_regclass($1)::oid::int';

CREATE TABLE DONELegajos (
  nLegajoID int PRIMARY KEY,
  sNumeroLegajo varchar(20) NOT NULL,
  sApellido varchar(100),
  sNombre varchar(100),
  sQrToken varchar(36),
  nEmpresaID int NOT NULL,
  lActiva smallint NOT NULL DEFAULT 1
);
CREATE TABLE DONELegajoPines (
  nLegajoID int PRIMARY KEY REFERENCES DONELegajos,
  sPinHash varchar(44),
  sPinSalt varchar(64),
  lPinMustChange smallint NOT NULL DEFAULT 0,
  dPinChangedAt timestamp
);
CREATE TABLE DONELegajoHuellas (
  nLegajoID int REFERENCES DONELegajos,
  nDedoID int,
  bHuella bytea,
  nFingerMask int,
  PRIMARY KEY (nLegajoID, nDedoID)
);
CREATE TABLE DONELegajoSucursales (
  nLegajoID int REFERENCES DONELegajos,
  nSucursalID int,
  lPermiteHuella smallint NOT NULL DEFAULT 1,
  lPermitePin smallint NOT NULL DEFAULT 1,
  lPermiteQr smallint NOT NULL DEFAULT 1,
  PRIMARY KEY (nLegajoID, nSucursalID)
);
CREATE TABLE DONETerminales (
  nTerminalID int PRIMARY KEY,
  sDescripcion varchar(100),
  nSucursalID int,
  nEmpresaID int NOT NULL
);
CREATE TABLE DONEVariablesSistema (
  nEmpresaID int,
  sClave varchar(50),
  sValor varchar(200),
  PRIMARY KEY (nEmpresaID, sClave)
);
CREATE TABLE DONEFichadas (
  nFichadaID serial PRIMARY KEY,
  nLegajoID int NOT NULL,
  sLegajoID varchar(20),
  dRegistro timestamp NOT NULL,
  sEntraSale varchar(1) NOT NULL,
  sOrigen varchar(10),
  nTerminalID int,
  nSucursalID int
);

-- Sample data of empresa 1. PINs: legajo 100 has 1234, legajo 300 has 4321, hashed as
-- OfflineManager.ComputeHash does (Base64 of SHA-256 over salt + PIN). Legajo 200 has a QR token
-- and a fingerprint row; legajo 300 may not clock in by PIN at sucursal 1.
INSERT INTO DONELegajos VALUES
  (1, '100', 'Pérez', 'Juan', NULL, 1, 1),
  (2, '200', 'Gómez', 'Ana', '3f2b8c1e-6d4a-4b7e-9a10-5c2d7e8f9a01', 1, 1),
  (3, '300', 'Díaz', 'Luis', NULL, 1, 1);
INSERT INTO DONELegajoPines VALUES
  (1, encode(sha256(convert_to('s4lt-100' || '1234', 'UTF8')), 'base64'), 's4lt-100', 0, now() - interval '10 days'),
  (3, encode(sha256(convert_to('s4lt-300' || '4321', 'UTF8')), 'base64'), 's4lt-300', 0, now() - interval '10 days');
INSERT INTO DONELegajoHuellas VALUES (2, 1, '\x0102030405'::bytea, 2);
INSERT INTO DONELegajoSucursales VALUES (1, 1, 1, 1, 1), (2, 1, 1, 1, 1), (3, 1, 1, 0, 1);
INSERT INTO DONETerminales VALUES (1, 'Entrada principal', 1, 1);
INSERT INTO DONEVariablesSistema VALUES (1, 'PinExpiraDias', '90');
