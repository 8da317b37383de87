-- The internal database: the four tables frmMain's SQL names, as the Access engine held them.
-- Yes/No flags are SMALLINT (true is -1); isChecked is BIT(1), read back as a Boolean.
CREATE TABLE IF NOT EXISTS [Batch Data] (
	DocId INT AUTO_INCREMENT PRIMARY KEY,
	Batch_Folder VARCHAR(255),
	FileName VARCHAR(255),
	isChecked BIT(1)
);

CREATE TABLE IF NOT EXISTS [Mapped Fields] (
	Docushare_Property VARCHAR(255),
	Property_Label VARCHAR(255),
	DataType VARCHAR(50),
	[Length] VARCHAR(50),
	Required SMALLINT,
	Include SMALLINT,
	Display SMALLINT,
	[Order] VARCHAR(50),
	IsExpression SMALLINT,
	ExpressionValue VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS [File Property Data] (
	DocID INT,
	Property_Label VARCHAR(255),
	Property_Value VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS [Mapped Properties to Load] (
	DocId INT,
	FileName VARCHAR(255),
	Docushare_Property VARCHAR(255),
	Property_Label VARCHAR(255),
	DataType VARCHAR(50),
	[Length] VARCHAR(50),
	Required SMALLINT,
	Include SMALLINT,
	Display SMALLINT,
	[Order] VARCHAR(50),
	IsExpression SMALLINT,
	ExpressionValue VARCHAR(255),
	Property_Value VARCHAR(255),
	ExpressionExpanded VARCHAR(255)
);

-- Access stores a true Yes/No value as -1.
CREATE TRIGGER IF NOT EXISTS [Mapped Fields Yes/No] BEFORE INSERT ON [Mapped Fields] FOR EACH ROW
	SET NEW.Required = -(NEW.Required <> 0), NEW.Include = -(NEW.Include <> 0),
		NEW.Display = -(NEW.Display <> 0), NEW.IsExpression = -(NEW.IsExpression <> 0);
