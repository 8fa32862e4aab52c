CREATE TABLE Customer (
    CustNo nvarchar(20) NOT NULL PRIMARY KEY,
    FirstName nvarchar(50),
    LastName nvarchar(50)
);

CREATE TABLE Location (
    CustNo nvarchar(20) NOT NULL,
    LocNo nvarchar(20) NOT NULL,
    Email nvarchar(100),
    PRIMARY KEY (CustNo, LocNo)
);

CREATE TABLE Equip (
    CustNo nvarchar(20) NOT NULL,
    LocNo nvarchar(20) NOT NULL,
    EqType nvarchar(50),
    Mfg nvarchar(50),
    Model nvarchar(50),
    Notes nvarchar(1000),
    Install datetime,
    Serial nvarchar(50)
);

CREATE TABLE ViewListHistory (
    Customer nvarchar(20) NOT NULL,
    Location nvarchar(20) NOT NULL,
    Date datetime,
    Department nvarchar(50),
    [Line ID] nvarchar(20),
    [History Code] nvarchar(20),
    Description nvarchar(1000),
    Reference nvarchar(50)
);
