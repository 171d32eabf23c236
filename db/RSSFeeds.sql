-- RSSFeeds: the feeds, link types and orders that ZDataHelper reads and writes, with sample rows.
CREATE TABLE Feeds (
    FeedId INT IDENTITY(1,1) PRIMARY KEY,
    category NVARCHAR(50) NOT NULL,
    title NVARCHAR(200),
    author NVARCHAR(100),
    link NVARCHAR(400),
    linkType NVARCHAR(50),
    linkValue NVARCHAR(400),
    shortDescription NVARCHAR(400),
    description NVARCHAR(4000),
    image NVARCHAR(400),
    publishedDate DATETIME,
    rank INT,
    beginDate DATETIME,
    endDate DATETIME
);
CREATE TABLE LinkTypes (
    LinkType NVARCHAR(50) PRIMARY KEY,
    LinkDescription NVARCHAR(200)
);
CREATE TABLE WWOrders (
    OrderId INT IDENTITY(1,1) PRIMARY KEY,
    appid NVARCHAR(50),
    item_number NVARCHAR(50),
    authorized INT,
    tx NVARCHAR(100),
    orderDate DATETIME DEFAULT CURRENT_TIMESTAMP
);
INSERT INTO LinkTypes (LinkType, LinkDescription) VALUES
    ('VIDEO', 'A video to play'),
    ('APP', 'An app in the store'),
    ('URL', 'A web page');
INSERT INTO Feeds (category, title, author, link, linkType, linkValue, shortDescription, description, image, publishedDate, rank, beginDate, endDate) VALUES
    ('workouts', 'Morning stretch', 'Ann', 'VIDEO|stretch.mp4', 'VIDEO', 'stretch.mp4', 'Ten minutes', 'A ten minute stretch.', 'stretch.png', '2022-03-04 05:06:07', 5, '2022-03-01 00:00:00', '2022-12-31 00:00:00'),
    ('workouts', 'Core blast', 'Bob', 'VIDEO|core.mp4', 'VIDEO', 'core.mp4', 'Abs', 'A short core workout.', 'core.png', '2022-03-05 08:00:00', 3, '2022-03-01 00:00:00', '2022-12-31 00:00:00'),
    ('workouts', 'Cool down', 'Ann', 'URL|cooldown.html', 'URL', 'cooldown.html', 'Breathe', 'How to cool down.', 'cool.png', '2022-03-06 09:30:00', 3, '2022-03-01 00:00:00', '2022-12-31 00:00:00'),
    ('news', 'New app out', 'Cid', 'APP|wildworkout', 'APP', 'wildworkout', 'Version 2', 'The app has a new version.', 'app.png', '2022-04-01 12:00:00', 4, '2022-04-01 00:00:00', '2022-12-31 00:00:00'),
    ('news', 'Summer plan', 'Dee', 'URL|summer.html', 'URL', 'summer.html', 'Eight weeks', 'An eight week plan.', 'summer.png', '2022-05-01 12:00:00', 1, '2022-05-01 00:00:00', '2022-12-31 00:00:00');
GO
CREATE PROCEDURE usp_GetJsonByCategory
    @category NVARCHAR(50)
AS
    SELECT * FROM Feeds WHERE category = @category ORDER BY rank DESC, publishedDate DESC;
GO
CREATE PROCEDURE usp_AddNewFeed
    @category NVARCHAR(50), @title NVARCHAR(200), @author NVARCHAR(100), @link NVARCHAR(400),
    @linkType NVARCHAR(50), @linkValue NVARCHAR(400), @shortDescription NVARCHAR(400),
    @description NVARCHAR(4000), @image NVARCHAR(400), @rank INT, @beginDate DATETIME, @endDate DATETIME
AS
    INSERT INTO Feeds (category, title, author, link, linkType, linkValue, shortDescription, description, image, publishedDate, rank, beginDate, endDate)
    VALUES (@category, @title, @author, @link, @linkType, @linkValue, @shortDescription, @description, @image, CURRENT_TIMESTAMP, @rank, @beginDate, @endDate);
    SELECT * FROM Feeds WHERE FeedId = (SELECT MAX(FeedId) FROM Feeds);
GO
CREATE PROCEDURE usp_UpdateFeed
    @strFeedId NVARCHAR(20), @category NVARCHAR(50), @title NVARCHAR(200), @author NVARCHAR(100),
    @link NVARCHAR(400), @linkType NVARCHAR(50), @linkValue NVARCHAR(400), @shortDescription NVARCHAR(400),
    @description NVARCHAR(4000), @image NVARCHAR(400), @rank INT, @beginDate DATETIME, @endDate DATETIME
AS
    UPDATE Feeds SET category = @category, title = @title, author = @author, link = @link,
        linkType = @linkType, linkValue = @linkValue, shortDescription = @shortDescription,
        description = @description, image = @image, rank = @rank, beginDate = @beginDate, endDate = @endDate
    WHERE FeedId = CAST(@strFeedId AS INT);
    SELECT * FROM Feeds WHERE FeedId = CAST(@strFeedId AS INT);
GO
CREATE PROCEDURE usp_DeleteFeed
    @strFeedId NVARCHAR(20)
AS
    DELETE FROM Feeds WHERE FeedId = CAST(@strFeedId AS INT);
GO
CREATE PROCEDURE usp_AddNewWWOrder
    @appid NVARCHAR(50), @item_number NVARCHAR(50), @authorized INT, @tx NVARCHAR(100)
AS
    INSERT INTO WWOrders (appid, item_number, authorized, tx) VALUES (@appid, @item_number, @authorized, @tx);
    SELECT * FROM WWOrders WHERE OrderId = (SELECT MAX(OrderId) FROM WWOrders);
GO
