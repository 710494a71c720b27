/*
 * Entity holding a database version number and its creation time.
 */
namespace Cordova.DB;

using System;

public class DBVersion
{
    public int DBVersion1 { get; set; }

    public DateTime CreatedDateTime { get; set; }

}
