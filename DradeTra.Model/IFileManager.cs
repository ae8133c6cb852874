/*
 * Maps a path string to a video Uri or to a local Uri.
 */
using System;

namespace DradeTra.Model
{
    public interface IFileManager
    {
	    Uri GetVideoUri(string path);

        Uri GetLocalUri(string path);
    }
}
