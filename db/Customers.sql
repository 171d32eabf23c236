-- Customers: the customers that DataHelper reads, with sample rows.
CREATE TABLE Customers (
    CustomerID NVARCHAR(5) PRIMARY KEY,
    CompanyName NVARCHAR(40) NOT NULL,
    ContactName NVARCHAR(30),
    City NVARCHAR(15),
    Country NVARCHAR(15)
);
INSERT INTO Customers (CustomerID, CompanyName, ContactName, City, Country) VALUES
    ('C001', 'Eastern Connection', 'Ann Devon', 'London', 'UK'),
    ('C002', 'Alfreds Futterkiste', 'Maria Anders', 'Berlin', 'Germany'),
    ('C003', 'Wolski Zajazd', 'Zofia Nowak', 'Warszawa', 'Poland'),
    ('C004', 'Chop-suey Chinese', 'Yang Wang', 'Bern', 'Switzerland'),
    ('C005', 'Bon app', 'Laurence Petit', 'Marseille', 'France');
GO
