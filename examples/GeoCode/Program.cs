/*
 * Geocodes one free-text argument, or four arguments as street, postal code, city and country, and
 * prints the result.
 */
using System;
using valmetra.Maps.GeoCoding;

var result = args.Length == 1
    ? GeoCoder.GeoCode(args[0])
    : GeoCoder.GeoCode(new GeoCodingQuery { Street = args[0], PostalCode = args[1], City = args[2], Country = args[3] });
Console.WriteLine($"{result.DisplayName} | {result.Lat} {result.Lon} | {string.Join(" ", result.Boundries)}");
