#!/usr/bin/env python3
"""Stand-in for the drag-race timing box: a pty that answers the driver's serial protocol.

python3 stubs/box.py PORT REPLIES links PORT to the pty and prints each line it gets as
"got LINE". "V" gets a line "D"; "N" or "P" gets '@', the next `race` line's fields each
ended by '\\n', then '!'; "T" the same from the next `sensors` line. Each kind of REPLIES line
is taken in order, and its last line repeats."""
import os, signal, sys, tty

port, replies = sys.argv[1], {}
for line in open(sys.argv[2]):
    kind, *fields = line.split()
    replies.setdefault(kind, []).append(fields)

def answer(kind):
    fields = replies[kind].pop(0) if len(replies[kind]) > 1 else replies[kind][0]
    return "@" + "".join(f + "\n" for f in fields) + "!"

signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(port):
    os.remove(port)
os.symlink(os.ttyname(slave), port)
try:
    buffer = b""
    while True:
        buffer += os.read(master, 1024)
        while b"\n" in buffer:
            line, buffer = buffer.split(b"\n", 1)
            line = line.decode().strip()
            print("got " + line, flush=True)
            reply = {"V": "D\n", "N": "race", "P": "race", "T": "sensors"}.get(line)
            if reply in replies:
                reply = answer(reply)
            if reply:
                os.write(master, reply.encode())
finally:
    os.remove(port)
