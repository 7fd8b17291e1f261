/*
 * Adds an image rendition to a SharePoint site collection unless one with the same name is already
 * defined. It takes the site URL, rendition name, width and height from the arguments, loads the
 * site's rendition collection, and scans it for the name. Only when no match is found does it add
 * the new entry and save the collection.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;

namespace AddImageRendition
{
    class Program
    {
        static void Main(string[] args)
        {
            // Four arguments are required and any extra ones are ignored.
            if (args.Length < 4)
            {
                Console.WriteLine("Please enter the URL, Image Rendition name, length, and width");
                return;
            }

            Console.WriteLine("Loading Image Renditions...");

            using (SPSite site = new SPSite(args[0]))
            {
                ImageRenditionCollection existingImageRenditions = SiteImageRenditions.GetRenditions(site);
                bool exists = false;

                foreach (ImageRendition existingRendition in existingImageRenditions)
                {
                    // The name comparison is exact and case-sensitive, and the loop keeps scanning
                    // after a match.
                    if (existingRendition.Name == args[1])
                    {
                        exists = true;
                        Console.WriteLine("Image Rendition with name \"" + args[1] + "\" already exists.");
                    }
                }

                if (!exists)
                {
                    Console.WriteLine("Adding existing Image Rendition with name \"" + args[1] + "\"...");
                    // The third argument becomes the width and the fourth the height, and
                    // Convert.ToInt32 throws on non-numeric text before anything is added.
                    ImageRendition rendition = new ImageRendition
                    {
                        Name = args[1],
                        Width = Convert.ToInt32(args[2]),
                        Height = Convert.ToInt32(args[3])
                    };

                    existingImageRenditions.Add(rendition);
                    // Update is called after Add to save the changed collection to the site.
                    existingImageRenditions.Update();
                }
            }
        }
    }
}
