"""Shared by the tool stand-ins in stubs/ (mkvextract, MP4Box, eac3to, BeSweet): turns the Windows
paths in their arguments into Linux ones and hands the work on to Debian's programs."""
import re
import subprocess
import sys


def path(arg):
    # Mono splits a command line as a POSIX shell does, so inside quotes "\$" arrives as "$": a '$'
    # right after a name character has lost the separator in front of it.
    arg = re.sub(r'(?<=[^\\/$])\$', r'\\$', arg)
    return arg.replace('\\', '/')


def run(command):
    """Runs a program; when it fails, the stand-in fails with its exit code."""
    code = subprocess.call(command)
    if code != 0:
        sys.exit(code)


def ffmpeg(*arguments):
    run(['ffmpeg', '-nostdin', '-hide_banner', '-loglevel', 'error', '-y'] + list(arguments))


def gain_filter(gain):
    """The volume filter for a gain such as '-0db' or '+3dB'."""
    match = re.fullmatch(r'([+-]?\d+(?:\.\d+)?)db', gain, re.IGNORECASE)
    if match is None:
        sys.exit('bad gain: ' + gain)
    return 'volume=%sdB' % match.group(1)


def argument_after(arguments, name):
    """The value that follows an option, whose name is matched case-insensitively."""
    lowered = [a.lower() for a in arguments]
    return arguments[lowered.index(name.lower()) + 1]

