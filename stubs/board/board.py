#!/usr/bin/env python3
# Stand-in for a real board (a device this machine lacks): answers the program on a serial line, the
# framed download protocol in uart and usb mode or a U-Boot console in uboot mode, and stores what it
# receives under a folder. The serial line is this process's standard input and output; start it with
# socat on a pseudo-terminal (see stubs/board/start).
import argparse
import os
import sys
import tty

import framed
import uboot


def main():
    parser = argparse.ArgumentParser(description='Stand-in board on a serial line (stdin/stdout).')
    parser.add_argument('mode', choices=['uart', 'usb', 'uboot'])
    parser.add_argument('store', help='folder for what the board receives')
    parser.add_argument('--fail', default=os.environ.get('BOARD_FAIL', ''),
                        help='a step that fails, e.g. continue or "nand write" (default: $BOARD_FAIL)')
    args = parser.parse_args()
    os.makedirs(args.store, exist_ok=True)
    if os.isatty(0):
        tty.setraw(0)
    print('board: %s mode, store %s, fail %r' % (args.mode, args.store, args.fail), file=sys.stderr, flush=True)
    if args.mode == 'uboot':
        uboot.run(0, 1, args.store, args.fail)
    else:
        framed.run(0, 1, args.mode == 'usb', args.store, args.fail)


if __name__ == '__main__':
    main()
