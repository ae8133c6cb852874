/*
 * Turns relative file names into video or local-storage URIs through Package.FileManager, which
 * must already be set.
 */
using System;

namespace DradeTra.Model
{
    static class UrlManager {
        public static Uri GetVideoUri( String path ) => Package.FileManager.GetVideoUri( path );
        public static Uri GetStorageUri( String path ) => Package.FileManager.GetLocalUri( path );
    }
}
