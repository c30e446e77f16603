-- The DICOM service's own tables, in its database beside PelvoNo's imaging tables: the users of its
-- administration service (login, the MD5 hex of the password, name, access level, last address and
-- action), their access log, the remote entities (title, address, port, note) and the reader of each
-- user's studies.
CREATE TABLE IF NOT EXISTS dicom_users (
  login VARCHAR(64) NOT NULL PRIMARY KEY,
  password VARCHAR(64) NOT NULL DEFAULT '',
  roles VARCHAR(255) NOT NULL DEFAULT '',
  access INT NOT NULL DEFAULT 0,
  last_ip VARCHAR(64) NULL,
  last_action DATETIME NULL
) DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS dicom_log (
  id INT AUTO_INCREMENT PRIMARY KEY,
  login VARCHAR(64) NOT NULL,
  Date DATETIME NOT NULL,
  Entry TEXT,
  KEY (login)
) DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS dicom_targets (
  title VARCHAR(16) NOT NULL PRIMARY KEY,
  address VARCHAR(255) NOT NULL DEFAULT '',
  port INT NOT NULL DEFAULT 104,
  target VARCHAR(255) NOT NULL DEFAULT ''
) DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;

CREATE TABLE IF NOT EXISTS dicom_rx (
  rxer VARCHAR(64) NOT NULL,
  login VARCHAR(64) NOT NULL,
  KEY (login)
) DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;
