using System;
using RalraLin.BackupAgent.win32;
using RalraLin.BackupAgent.win32.kernel32;

namespace RalraLin.BackupAgent.vss
{
    public class Util
    {

        /// <summary>
        /// The index is how many times the size was divided by 1024, with 0 meaning Bytes.
        /// </summary>
        public static string[] SIZES = { "Bytes", "KB", "MB", "GB", "TB", "PB", "HB", "SB", "OB", "NB", "DB" };

        public static string[] TIMES = { "second(s)", "minute(s)", "hour(s)", "day(s)", "week(s)", "year(s)" };

        /// <summary>
        /// Paths of 240 characters or more get the \\?\ prefix.
        /// </summary>
        public const int MAX_DIR_PATH = 240;

        public const long MAXDWORD = 0xffffffff;

        /// <summary>
        /// Adds the \\?\ prefix so Win32 calls accept long paths, and a null path comes back as an
        /// empty string.
        /// </summary>
        public static string convertLongPath(string path)
        {

            string myPath = path != null ? path : "";


            // Cancel if path is shorter than MAX_DIR_PATH, as we don't need to be converted

            if (myPath.StartsWith(@"\\?\") || myPath.StartsWith(@"//?/") || myPath.Length < MAX_DIR_PATH)
            {
                return myPath;
            }



            // Check for and expand on UNC path detection; assumes \\MyPath\MyServer format.

            if (myPath.StartsWith(@"\\") || myPath.StartsWith(@"//"))
            {
                // One leading slash is dropped, so \\server\share becomes \\?\UNC\server\share.
                myPath = myPath.Substring(1);

                return @"\\?\UNC" + myPath;

            }

            else
            {
                return @"\\?\" + myPath;
            }

        }

        /// <summary>
        /// Calculates the file size from the WIN32_FIND_DATA structure
        /// </summary>
        /// <param name="findData"></param>
        public static long getFileSizeFromStructWIN32_FIND_DATA (WIN32_FIND_DATA  findData)  
        {
            // The high DWORD times 2^32 plus the low DWORD, so high 1 and low 10 gives 4294967306.
            long size = (findData.nFileSizeHigh * 4294967296) + findData.nFileSizeLow; 

           return size;
        }


        /// <summary>
        /// For example, 1536 divides to 1.5 (KB), then 0.0015 stops the loop, giving "1.50KB". A
        /// size of 0 gives "0.00Bytes".
        /// </summary>
        public static string getSizeString(long size)
        {
            //what type of size is it (kb, mb, bytes, gb)

            double sizeCount = 1024;
            double currentSize = 0;
            double checkAgainstSize = (double)size;
            int sizeType = 0;

            do
            {
                currentSize = checkAgainstSize;

                checkAgainstSize = currentSize / sizeCount;

                sizeType++;

            }
            while (checkAgainstSize >= 1);

            // A size that runs past the last unit falls back to the raw byte count.
            if (sizeType >= SIZES.Length)
                return size.ToString("n") + "Bytes";

            return currentSize.ToString("n") + SIZES[sizeType - 1];
            

        }

        /// <summary>
        /// Takes seconds and steps up by 60, 60, 24, 7 and 52. For example, 90 gives 1.5 then
        /// 0.025, so the result is "1.50 minute(s)".
        /// </summary>
        public static string getTimeString(double timeDifference)
        {
            double timeCount = 60;
            double currentTime = 0;
            double checkAgainstTime = timeDifference;
            int timeType = 0;
        
            //second to minute
            currentTime = checkAgainstTime;
            checkAgainstTime = currentTime / timeCount;

            timeType++;

            //if minutes is not minutes goto hours
            if (checkAgainstTime >= 1)
            {
                currentTime = checkAgainstTime;
                checkAgainstTime = currentTime / timeCount;

                timeType++;

                //if hours is not an hour go to days
                if (checkAgainstTime >= 1)
                {
                    timeCount = 24;
                    currentTime = checkAgainstTime;
                    checkAgainstTime = currentTime / timeCount;

                    timeType++;

                    //if day is not a day goto the week
                    if (checkAgainstTime >= 1)
                    {
                        timeCount = 7;
                        currentTime = checkAgainstTime;
                        checkAgainstTime = currentTime / timeCount;

                        timeType++;

                        //if week is not a week go to year
                        if (checkAgainstTime >= 1)
                        {
                            timeCount = 52;
                            currentTime = checkAgainstTime;
                            checkAgainstTime = currentTime / timeCount;

                            timeType++;

                            if (checkAgainstTime >= 1)
                            {
                                currentTime = checkAgainstTime;

                                timeType ++;
                            }
                        }
                        
                    }
                }
            }

            if (timeType > TIMES.Length)
            {
                return timeDifference.ToString("n") + " second(s)";
            }


            return currentTime.ToString("n") +  " " + TIMES[timeType - 1];

        }
    }


}
